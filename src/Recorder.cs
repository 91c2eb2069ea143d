/*
 * Records from a chosen input device into tempRec.wav in the output folder, then plays that file
 * back, reporting each state change to the window through delegate fields. recordToTemp is a
 * toggle: the first call opens a WaveIn device and a WaveFileWriter, and the second closes both
 * and calls setupPlayer so the finished file can be played. The recording flag, the open streams
 * and recordingFile are shared by every method, so playback is refused while recording and
 * stopPlaying runs before a new recording reopens the file. Device failures surface as MmException
 * and are answered by tearing down and rebuilding the affected side.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;

using NAudio;
using NAudio.Wave;
using System.IO;
using PelsaNex;

namespace PelsaNex {
    class Recorder {
        private WaveIn sourceStream;
        private WaveFileWriter waveWriter;
        private WaveFileReader waveReader;
        private IWavePlayer output;
        /// <summary>
        /// Set just before StartRecording and cleared when the toggle stops recording or
        /// badRecording resets it; playTempWave and startSaveFile refuse to act while it is set.
        /// </summary>
        private bool recording;
        /// <summary>
        /// Full path of tempRec.wav under the folder that was typed when recording started;
        /// setupPlayer reopens this same path after every stop.
        /// </summary>
        private string recordingFile;
        //Event used for sending audio information to main
        public System.EventHandler Playback_Stopped;
        public System.EventHandler Playback_Start;
        public System.EventHandler Playback_RecStopped;
        public System.EventHandler Recording_Stopped;
        public System.EventHandler Recording_Start;
        public System.EventHandler Recording_Broken;
        public System.EventHandler Label_Update;

    /// <summary>
    /// The device list is filled at once, so a microphone can be chosen before the first recording.
    /// </summary>
    public Recorder(ComboBox sourceList) {
        this.refresh(sourceList);
    }
        //Creates a list of available microphones
        public void refresh(ComboBox sourceList) {
            List<WaveInCapabilities> sources = new List<WaveInCapabilities>();
            // Combo box position i stays device number i, because recordToTemp hands SelectedIndex
            // straight to WaveIn.DeviceNumber; with three devices, picking the third item records
            // from device 2.
            for (int i = 0; i < WaveIn.DeviceCount; i++) {
                sources.Add(WaveIn.GetCapabilities(i));
            }
            // Clearing also drops the selection, so after a refresh SelectedIndex is -1 and
            // recordToTemp asks for a microphone again.
            sourceList.Items.Clear();
            // Print out the available devices
            foreach (var source in sources) {
                sourceList.Items.Add(source.ProductName);
            }
        }

        public void recordToTemp(TextBox textBox,ComboBox sourceList) {
            // Playback is closed first because the player holds tempRec.wav open, and that file is
            // about to be finished or deleted and rewritten.
            this.stopPlaying();
            if (this.Playback_RecStopped != null) {
                this.Playback_RecStopped(this,null);
            }
            if (this.recording) {
                // If crash, reset recorder
                try {
                    // On the second press, closing the writer finishes the WAV file and
                    // setupPlayer then opens it for playback; if the device has already failed,
                    // badRecording resets everything instead.
                    this.stopRecording();
                } catch (NAudio.MmException e) {
                    this.badRecording(sourceList, e);
                    return;
                }
                this.recording = false;
                if (this.Recording_Stopped != null) {
                    this.Recording_Stopped(this, null);
                }
                if (this.Label_Update != null) {
                    this.Label_Update("Recording Successfully created.\nPlay recording and save it as .raw", null);
                }
                this.setupPlayer();
                return;
            }
            this.recordingFile = string.Format("{0}\\tempRec.wav", textBox.Text);
            if (textBox.Text == "") {
                this.sendMessage("No Destination", "No output folder specified.", "Information");
                return;
            }

            // Check for existing file
            if (File.Exists(this.recordingFile)) {
                // A leftover tempRec.wav is removed; if it is locked, recording is abandoned
                // before any device is opened.
                try {
                    File.Delete(this.recordingFile);
                } catch(IOException){
                    this.sendMessage("ERROR: IOException", this.recordingFile+" already exists and could not be deleted!", "Error");
                    return;
                }
            }

            // Check if input is selected:
            if (sourceList.SelectedIndex == -1) {
                this.sendMessage("Input device", "Select a microphone.", "Information");
                return;
            }

            int selection = sourceList.SelectedIndex;
            // Catch potential crash
            try {
                this.sourceStream = new WaveIn();
                this.sourceStream.DeviceNumber = selection;
                // The two-argument WaveFormat is 16-bit PCM, so a mono device records 44100 × 2 ×
                // 1 = 88200 bytes per second and a stereo one 176400.
                this.sourceStream.WaveFormat = new WaveFormat(44100, WaveIn.GetCapabilities(selection).Channels);
    
                // Set up events and objects
                this.sourceStream.DataAvailable += new EventHandler<WaveInEventArgs>(sourceStream_DataAvailable);
                // The writer exists before StartRecording, so the first buffer already has a file
                // to go into.
                this.waveWriter = new WaveFileWriter(this.recordingFile, this.sourceStream.WaveFormat);
                // start recording
                this.recording = true;
                // The flag is set before StartRecording so that, if starting throws, badRecording
                // is the one place that clears it.
                this.sourceStream.StartRecording();
            } catch (NAudio.MmException e) {
                this.badRecording(sourceList, e);
                return;
            }
            if (this.Recording_Start != null) {
                this.Recording_Start(this, null);
            }
        }
        //Plays or pauses the recorded tempRec.wav file.
        public void playTempWave() {
            // Playback is refused while recording because tempRec.wav is still being written.
            if (this.recording) return;
            // One button drives three states: Stopped starts from the reader's position, Playing
            // pauses and reports Playback_Stopped so the button shows Play, and Paused resumes
            // where it was.
            switch (this.output.PlaybackState) {
                case PlaybackState.Stopped:
                    try {
                        this.output.Play();
                    } catch (NAudio.MmException e) {
                        // On a device error the player is torn down and rebuilt on the same file,
                        // so the next press starts from the beginning on a fresh WaveOut.
                        this.sendMessage("ERROR: Audio Output", "Audio output device has been changed or removed \nThe output device will be reset \n" + e.Message, "Error");
                        this.stopPlaying();
                        if (this.Playback_Stopped != null) {
                            this.Playback_Stopped(this, null);
                        }
                        this.setupPlayer();
                        return;
                    }
                    if (this.Playback_Start != null) {
                        this.Playback_Start(this, null);
                    }
                    break;
                case PlaybackState.Playing:
                    try {
                        this.output.Pause();
                    } catch (NAudio.MmException e) {
                        this.sendMessage("ERROR: Audio Output", "Audio output device has been changed or removed \nThe output device will be reset \n" + e.Message, "Error");
                        this.stopPlaying();
                        if (this.Playback_Stopped != null) {
                            this.Playback_Stopped(this, null);
                        }
                        this.setupPlayer();
                        return;
                    }
                    if (this.Playback_Stopped != null) {
                        this.Playback_Stopped(this, null);
                    }
                    break;
                case PlaybackState.Paused:
                    try {
                        this.output.Play();
                    } catch (NAudio.MmException e) {
                        this.sendMessage("ERROR: Audio Output", "Audio output device has been changed or removed \nThe output device will be reset \n" + e.Message, "Error");
                        this.stopPlaying();
                        if (this.Playback_Stopped != null) {
                            this.Playback_Stopped(this, null);
                        }
                        this.setupPlayer();
                        return;
                    }
                    if (this.Playback_Start != null) {
                        this.Playback_Start(this, null);
                    }
                    break;
                default:
                    this.sendMessage("ERROR: Audio player state", "Player not initialized.", "Error");
                    break;
            }
        }
        //Opens filestream
        public void setupPlayer() {
            // New reader and output objects overwrite both fields, so callers close the previous
            // ones with stopPlaying first, as output_PlaybackStopped, recordToTemp and the error
            // paths do.
            this.waveReader = new WaveFileReader(this.recordingFile);
            // Crashes due to bad source file. Program can not do anything about this.
            this.output = new WaveOut();
            WaveChannel32 volumeStream = new WaveChannel32(this.waveReader);
            // Without padding the stream ends with the file, so WaveOut stops by itself and raises
            // PlaybackStopped instead of playing silence.
            volumeStream.PadWithZeroes = false;
            this.output.Init(volumeStream);
            // This handler is subscribed last, and stopPlaying removes it before disposing.
            this.output.PlaybackStopped += this.output_PlaybackStopped;
        }
        // Close recording streams
        public void stopRecording() {
            if (this.sourceStream != null) {
                // The device is stopped and disposed before the writer, so no buffer lands in a
                // closed file; disposing the writer completes the WAV header. The recording flag
                // is left to recordToTemp.
                this.sourceStream.StopRecording();
                this.sourceStream.Dispose();
                this.sourceStream = null;
            }
            if (this.waveWriter != null) {
                this.waveWriter.Dispose();
                this.waveWriter = null;
            }
        }

        // Close playback streams
        public void stopPlaying() {
            if (this.output != null) {
                // A paused player is disposed without Stop. The output goes before the reader it
                // pulls from.
                // Detached first: a late PlaybackStopped from this player would rebuild it on a
                // tempRec.wav that is being recorded or saved.
                this.output.PlaybackStopped -= this.output_PlaybackStopped;
                if (this.output.PlaybackState == PlaybackState.Playing) {
                    this.output.Stop();
                }
                this.output.Dispose();
                this.output = null;
            }
            // The reader goes after the output; both fields are nulled, so a second call does
            // nothing.
            if (this.waveReader != null) {
                this.waveReader.Dispose();
                this.waveReader = null;
            }
        }
        
        /*********Saving functions **********/
        
        //Checks for length and filetype
        public string startSaveFile(String name) {
            if (this.recording) {
                sendMessage("Recording in progress", "Can not save during recording.", "Warning");
                return null;
            }
            // Here length is the last index, so a name needs at least five characters: "a.raw"
            // gives 4, passes, and indices 1 to 4 hold '.', 'r', 'a', 'w'; ".raw" gives 3 and is
            // rejected.
            int length = name.Length - 1;
            if (length < 4) {
                sendMessage("Filename rejected", "Filename must be 4 or more characters long and end in .raw.", "Warning");
                return null;
            }
            // The comparison is case-sensitive, so "take.RAW" is rejected; an accepted name is
            // returned unchanged and the caller adds the folder.
            if (name[length - 3] == '.' && name[length - 2] == 'r' && name[length - 1] == 'a' && name[length] == 'w') {
                // Name accepted
                return name;
            }
            sendMessage("Filename rejected","Make sure filename end in: .raw.","Warning");
            return null;
        }
        //getter
        public string getRecordingFile() {
            // Callers compare against this exact text to tell that nothing has been recorded yet.
            if (this.recordingFile != null) return this.recordingFile;
            return "No recording available";
        }
        /// <summary>
        /// The type word picks the icon; any word other than Error, Warning or Information shows
        /// none.
        /// </summary>
        private void sendMessage(String headline, String message, String type) {
            MessageBoxButton buttons = MessageBoxButton.OK;
            MessageBoxImage icon;
            switch (type) {
                case "Error":
                    icon = MessageBoxImage.Error;
                    break;
                case "Warning":
                    icon = MessageBoxImage.Exclamation;
                    break;
                case "Information":
                    icon = MessageBoxImage.Information;
                    break;
                default:
                    icon = MessageBoxImage.None;
                    break;
            }
            MessageBox.Show(message, headline, buttons, icon);
        }
        // handles broken recordings
        private void badRecording(ComboBox sourceList, NAudio.MmException e) {
            // This is reached from a failure while starting or while stopping: it returns to the
            // not-recording state, reports Recording_Broken and reloads the devices because the
            // failing one may be gone.
            this.recording = false;
            this.sourceStream.Dispose();
            if (this.waveWriter != null) {
                this.waveWriter.Dispose();
                this.waveWriter = null;
            }
            if (this.Recording_Broken != null) {
                this.Recording_Broken(this, null);
            }
            this.refresh(sourceList);
            this.sendMessage("ERROR: Audio Input", "Audio input device has been changed or removed \nThe output device will be reset \n" + e.Message, "Error");
        }
        //Used to keep filestream updated
        void sourceStream_DataAvailable(object sender, WaveInEventArgs e) {
            // Buffers that arrive while no writer is open are dropped.
            if (this.waveWriter == null) return;
            this.waveWriter.WriteData(e.Buffer, 0, e.BytesRecorded);
            // Flushing after each buffer makes WaveFileWriter update the header, so the file on
            // disk stays a valid WAV up to the data written so far.
            this.waveWriter.Flush();
        }
        
        // Used to know when player finished playing audio
        void output_PlaybackStopped(object sender, StoppedEventArgs e) {

            // This event is raised both when playback reaches the end and when the device fails;
            // either way the player is rebuilt on the same file, so the next Play starts from the
            // beginning.
            if (e.Exception != null) {
                // Event sends a null pointer exception, must skip it or app crashes.
                this.sendMessage("ERROR: Audio Output", "Audio output device has been changed or removed \nThe output device will be reset \n" + e.Exception.Message, "Error");
                e.Exception.Data.Clear();
            }
            this.stopPlaying();
            if (this.Playback_Stopped != null) {
                this.Playback_Stopped(this, null);
            }
            this.setupPlayer();
        }
    }
}
