using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using Microsoft.Win32;
using System.IO;
using NAudio.Wave;

namespace PelsaNex {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {

        /// <summary>
        /// Opened with Multiselect, and its InitialDirectory is moved to the folder of the last
        /// file added.
        /// </summary>
        private OpenFileDialog fileBrowser;
        private System.Windows.Forms.FolderBrowserDialog folderBrowser;
        private Converter converter;
        /// <summary>
        /// Mirrors conversionList.Items one-for-one; every add, remove and clear must touch both.
        /// The conversion thread receives this list, not the ListView items.
        /// </summary>
        private List<conversionItem> listViewCopy;
        private Recorder recorder;
          
        public MainWindow() {
            InitializeComponent();
            this.labelStatus.Content = "Ready to Record.\nPlayback disabled because there is no recording.";
            this.folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            this.fileBrowser = new OpenFileDialog();
            this.fileBrowser.Multiselect = true;
            // Recorder fills audioInputBox in its constructor, so it must be created after
            // InitializeComponent. Its events are wired afterwards, and Recorder checks each for
            // null before raising it.
            this.converter = new Converter(this);
            this.listViewCopy = new List<conversionItem>();
            this.recorder = new Recorder(audioInputBox);

            this.recorder.Playback_Stopped += this.Playback_Stopped;
            this.recorder.Playback_Start += this.Playback_Start;          
            this.recorder.Playback_RecStopped += this.Playback_RecStopped;
            this.recorder.Recording_Stopped += this.Recording_Stopped;
            this.recorder.Recording_Start += this.Recording_Start;
            this.recorder.Recording_Broken += this.Recording_Broken;
            this.recorder.Label_Update += this.Label_Update;
        }

/*************** Converter Handling Functions *****************/
    
        //Button that runs when add is clicked
        private void Add_Click(object sender,RoutedEventArgs e) {
            // Fallback folder for the next dialog, used when every picked file was already in the
            // list.
            String inputDirPath = "C:\\Users\\Public\\Music";
            this.fileBrowser.Filter = "Sound files (*.wav and *.wma)|*.wav; *.wma";
            Nullable<bool> result = this.fileBrowser.ShowDialog();
            
            if (result==true) {
                foreach (string filename in this.fileBrowser.FileNames) {
                    if (!this.itemExists(filename)) {
                        FileInfo file = new FileInfo(filename);
                        int filesize = (int)file.Length;
                        // Format the file using a standard format
                        string sizeString = string.Format(new FileSizeFormatProvider(), "{0:fs}", filesize);
                        conversionItem newConversion = new conversionItem(Path.GetFileNameWithoutExtension(filename),
                            sizeString, Path.GetExtension(filename), "Ready", filename);
                        this.listViewCopy.Add(newConversion);
                        this.conversionList.Items.Add(newConversion);
                        inputDirPath = filename;
                    }
                }
                // Derived from the last newly added file, so the next dialog opens where the user
                // left off.
                this.fileBrowser.InitialDirectory = this.converter.pathWithoutFile(inputDirPath);
            }
        }
        //function that runs when remove is clicked
        private void Remove_Click(object sender, RoutedEventArgs e) {
            if (this.conversionList.SelectedItems.Count > 0)  {
                // Copied first because removing from Items also changes SelectedItems, which would
                // break the enumeration.
                ArrayList selectedItems = new ArrayList(this.conversionList.SelectedItems);
                foreach(conversionItem item in selectedItems) {
                    this.conversionList.Items.Remove(item);
                    this.listViewCopy.Remove(item);
                }   
            }
        }
        //function that runs when clear is clicked
        private void Clear_Click(object sender, RoutedEventArgs e) {
            this.conversionList.Items.Clear();
            this.listViewCopy.Clear();
        }
        //function that runs when convert is clicked
        private void Convert_Click(object sender, RoutedEventArgs e) {
            // Read on the UI thread before the worker starts; the worker gets only this string.
            String outputDir = outputText.Text;
            this.ButtonsReady(false);
            Thread thread = new Thread(this.converter.convertList);
            // Element order (list, folder, window) must match what convertList unpacks. The
            // buttons stay locked until the converter calls converterSetButton.
            object[] pack = { this.listViewCopy, outputDir, this };
            thread.Start(pack);
        }
        //function that runs when output folder is clicked
        private void Directory_Click(object sender,RoutedEventArgs e) {
            System.Windows.Forms.DialogResult result = this.folderBrowser.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK) {
                this.outputText.Text = this.folderBrowser.SelectedPath;
            }
        }
        //Toggles button, used to make it impossible to start another conversion before, other is done.
        private void ButtonsReady(bool value) {
            // The play button is left out, so playback stays usable during a conversion.
            this.Add.IsEnabled = this.Remove.IsEnabled = this.Clear.IsEnabled = this.Convert.IsEnabled = this.Directory.IsEnabled = value;
            this.record.IsEnabled = refresh.IsEnabled = audioInputBox.IsEnabled = save.IsEnabled = fileText.IsEnabled=value;
            // Drops are refused too, as they would change the list the conversion thread walks.
            this.conversionList.AllowDrop = value;
            // The false branch removes the handlers that XAML attached, and the true branch
            // re-adds them. Calls must alternate, or a click would run its handler twice or not at
            // all.
            if (value) {
                this.Add.Click += this.Add_Click;
                this.Remove.Click += this.Remove_Click;
                this.Convert.Click += this.Convert_Click;
                this.Clear.Click += this.Clear_Click;
                this.Directory.Click += this.Directory_Click;
                this.record.Click += this.record_Click;
                this.refresh.Click += this.refresh_Click;
                this.save.Click += this.save_Click;
            } else {
                this.Add.Click -= this.Add_Click;
                this.Remove.Click -= this.Remove_Click;
                this.Convert.Click -= this.Convert_Click;
                this.Clear.Click -= this.Clear_Click;
                this.Directory.Click -= this.Directory_Click;
                this.record.Click -= this.record_Click;
                this.refresh.Click -= this.refresh_Click;
                this.save.Click -= this.save_Click;
            }
        }
        //Used to see if file to be added already exists
        private Boolean itemExists(String path) {
            // Ordinal, case-sensitive comparison on the full path.
            Boolean exists = false;
            if (this.listViewCopy.Count > 0) foreach (conversionItem item in this.listViewCopy) {
                if (item.file == path) {
                    exists = true;
                    break;
                }
            }
            return exists;
        }
        //Used to set status after done converting.
        public void converterSetStatus(conversionItem item) {
            foreach (conversionItem check in this.conversionList.Items) {
                if (check.file == item.file) {
                    check.status = item.status;
                }
            }
            // conversionItem raises no change notifications, so the view must be refreshed by hand
            // to show the new status.
            this.conversionList.Items.Refresh();
        }
        //used to toggle buttons
        public void converterSetButton() {
            this.ButtonsReady(true);
        }
        //Converter sets label and toggle buttons.
        public void converterSetButton(string status) {
            this.labelStatus.Content = status;
            this.ButtonsReady(true);
        }

/************** End of converter handling functions **************/
/********************* Recording handling functions ***************/

        //Controls event on record click
        //When Record button is pressed, aquires filename from text box. Stops any playing audio, starts recording, sets the recording file and readies the audio player
        //If the record button is pressed while recording, it instead calls stop recording events.
        private void record_Click(object sender, RoutedEventArgs e) {
            this.recorder.recordToTemp(outputText, audioInputBox);
        }

        //Executes when play button is clicked. When it recives order to play, proceed and play. When the order is to pause, Pause to current position.
        //Play and pause button goes to the same button, thus function handles both play and pause.
        private void play_Click(object sender, RoutedEventArgs e) {
            this.recorder.playTempWave();
        }

        //Executes when refresh button is clicked, refreshes list of available input devices, used for audio recording.
        private void refresh_Click(object sender, RoutedEventArgs e) {
            this.recorder.refresh(audioInputBox);
        }

        //Executes when save button is clicked. Gets destination from text box and filename from filename and converts the recorded tempRec.wav file into a .raw file based on input
        private void save_Click(object sender, RoutedEventArgs e) {
            // Returns null after already showing its own warning, so a null here needs no further
            // message.
            string filename =this.recorder.startSaveFile(fileText.Text);
            string recFilepath =this.recorder.getRecordingFile();
            // The sentinel must match Recorder.getRecordingFile's text exactly, or a
            // never-recorded session passes this check.
            if (filename != null && recFilepath !="No recording available") {
                // For example, folder C:\out and name take.raw give C:\out\take.raw.
                string outputFile = String.Format("{0}\\{1}", outputText.Text, filename);
                // If already exist, send message.
                if (File.Exists(outputFile)){
                    this.sendMessage("Filename rejected", "Filename already exists.", "Warning");
                    return;
                }
                // if no recording, alert and return;
                if (!File.Exists(recFilepath)){
                    this.sendMessage("Redundancy", "Previous recording already saved.", "Information");                
                    return;
                }
                // Lock gui into converter mode, and start converting in a thread.
                this.ButtonsReady(false);
                Thread thread = new Thread(this.converter.convertRecording);
                object[] pack = { recFilepath, outputFile };
                // Playback and recording are closed before the thread starts, so neither holds
                // tempRec.wav open while it is converted.
                this.recorder.stopPlaying();
                this.recorder.stopRecording();
                // Play stays disabled until a new recording is made.
                this.play.Content = this.FindResource("Play");
                this.play.IsEnabled = false;
                thread.Start(pack);
            }  
        }

        /****************Recorder events*********************/
        
        //Executes when player stops playing
        private void Playback_Stopped(object sender, EventArgs e) {
            this.play.Content = this.FindResource("Play");
        }
        //executes when player starts playing
        private void Playback_Start(object sender, EventArgs e) {
            this.play.Content = this.FindResource("Pause");
        }
        //Special situation where player must stop playing, because recording started.
        private void Playback_RecStopped(object sender, EventArgs e) {
            this.play.Content=this.FindResource("Play");
            this.play.IsEnabled = false;
        }
        //Executes when recorder stops recording
        private void Recording_Stopped(object sender, EventArgs e) {
            this.record.Content=this.FindResource("Record");
            this.play.IsEnabled = true;
        }
        //Executes when recorder starts recording
        private void Recording_Start(object sender, EventArgs e) {
            this.record.Content=this.FindResource("Stop");
        }
        //Executes when a broken recording happened, transfers all gui components to play ready 
        private void Recording_Broken(object sender, EventArgs e) {
            this.record.Content=this.FindResource("Record");
        }
        //Executes when a recording player wants to update the status label
        private void Label_Update(object sender, EventArgs e) {
            // The status text arrives as the sender, not the Recorder.
            string status= (string)sender;
            this.labelStatus.Content=status;
        }

        /// <summary>
        /// An unknown type string shows the box with no icon.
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
         
/********************* End of recording handling functions ***************/

        // Checks if dropped files are valid and blocks invalid.
        private void conversionList_DragOver(object sender, System.Windows.DragEventArgs e) {
            // Starts as blocked and clears on the first .wav or .wma, so one valid file in a mixed
            // drop is enough. The extension match is case-sensitive: ".WAV" counts as invalid.
            bool blockingRule = true;
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true) == true) {
                string[] files = e.Data.GetData(DataFormats.FileDrop, true) as string[];
                foreach (string file in files) {
                    if (Path.GetExtension(file) == ".wav" || Path.GetExtension(file) == ".wma") {
                        blockingRule = false;
                        break;
                    }
                }
            } else {//if no files are dropped, it is impossible to have valid files, thus remove effects.
                blockingRule = true;
            }
            if (blockingRule) {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }
        //Executes when files are dropped into the box.
        private void conversionList_Drop(object sender, System.Windows.DragEventArgs e) {
            
            // Filtered again per file, because DragOver admits a drop as long as any one file is
            // valid.
            string[] files = e.Data.GetData(DataFormats.FileDrop, true) as string[];
            if (files == null) {
                return;
            }
            foreach (string filename in files) {
                if (Path.GetExtension(filename) == ".wav" || Path.GetExtension(filename) == ".wma") {
                    if (!this.itemExists(filename)) {
                        FileInfo file = new FileInfo(filename);
                        int filesize = (int)file.Length;
                        // Format the file using a standard format
                        string sizeString = string.Format(new FileSizeFormatProvider(), "{0:fs}", filesize);
                        conversionItem newConversion = new conversionItem(Path.GetFileNameWithoutExtension(filename),
                            sizeString, Path.GetExtension(filename), "Ready", filename);
                        this.listViewCopy.Add(newConversion);
                        this.conversionList.Items.Add(newConversion);
                    }
                }
            }    
        }
        //Executed when user closes the program
        private void Window_Closed(object sender, EventArgs e) {
            // Releases the output device and the reader's handle on tempRec.wav.
            this.recorder.stopPlaying();
        }
    }
}
