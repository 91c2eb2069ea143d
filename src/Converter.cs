/*
 * Converts audio files to 16 kHz, 16-bit, mono, little-endian .raw files by running SoX through a
 * hidden cmd.exe, with FFmpeg first decoding .wma input to a temporary .wav. The public entry
 * points unpack their inputs from an object array and report progress to a MainWindow, sending UI
 * updates through its Dispatcher. Message boxes are shown straight from the calling thread. Each
 * item's status string drives both the window's display and which items convertList skips on a
 * later run. Within one run, a single Process and ProcessStartInfo pair is reused, with Arguments
 * overwritten before each Start.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;
using System;
using System.Collections.Generic;
using System.IO;

namespace PelsaNex
{
    class Converter
    {
        private List<conversionItem> list;
        private MainWindow main;

        public Converter(MainWindow _main)
        {
            main = _main;
        }

        /// <summary>
        /// Expects parms as [list of items, output folder, MainWindow]; the window replaces the one
        /// given to the constructor. The returned failure counts of convertWav and convertWma are
        /// summed into errors, and converterSetButton is called on the UI thread once every item
        /// has been handled.
        /// </summary>
        public void convertList(Object parameters)
        {
            Object[] parms = (Object[])parameters;
            List<conversionItem> list = (List<conversionItem>)parms[0];
            string outputPath = (string)parms[1];
            main = (MainWindow)parms[2];

            Process process = new Process();
            ProcessStartInfo task = new ProcessStartInfo();
            this.list = list;

            int errors = 0;

            task.WindowStyle = ProcessWindowStyle.Hidden;
            task.FileName = "cmd.exe";

            if (list.Count > 0)
            {
                foreach (conversionItem item in list)
                {
                    // Only "Converted" items are skipped, so items left as "File Exists" or
                    // "Failed" are attempted again on the next run.
                    if (item.status != "Converted")
                    {
                        switch (item.type)
                        {
                            case ".wav":
                                errors += convertWav(item, process, task, outputPath);
                                break;

                            case ".wma":
                                errors += convertWma(item, process, task, outputPath);
                                break;

                            // An unsupported extension shows a message but is not added to errors,
                            // so it does not appear in the final warning count.
                            default:
                                sendMessage("ERROR: Unsupported file extension", item.name + " does not have a valid extension!", "Error");
                                break;
                        }
                    }
                }
            }
            else
            {
                sendMessage("Empty list", "No files are selected for conversion.", "Information");
            }

            if (errors > 0)
            {
                sendMessage(" WARNING!", errors + " file(s) could not be converted.", "Warning");
            }

            main.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    main.converterSetButton();
                }));
        }

        /// <summary>
        /// Returns 1 on failure and 0 otherwise. Success is judged only by whether the .raw file
        /// exists after SoX exits; the exit code is ignored.
        /// </summary>
        private int convertWav(conversionItem item, Process process, ProcessStartInfo task, string outputPath)
        {
            string input, output;
            int errors = 0;

            setListStatus(item, "Converting");
            input = item.file;

            // For example, outputPath "C:\out" and input "D:\a\song.wav" give "C:\out\song.raw".
            output = String.Format("{0}\\{1}.raw", outputPath, Path.GetFileNameWithoutExtension(input));
            // "/C" makes cmd run the command and then close. The SoX folder is resolved relative
            // to the process's working directory.
            task.Arguments = String.Format(@"/C SoX\sox ""{0}"" -r 16k -b 16 -c 1 --endian little ""{1}""", input, output);

            // An existing output counts as no error and leaves the item at "File Exists" without
            // running SoX.
            if (File.Exists(output))
            {
                setListStatus(item, "File Exists");
                return errors;
            }

            process.StartInfo = task;
            process.Start();
            process.WaitForExit();
            process.Close();

            if (!File.Exists(output))
            {
                errors++;
                setListStatus(item, "Failed");
            }
            else
            {
                setListStatus(item, "Converted");
            }

            return errors;
        }

        /// <summary>
        /// Uses two passes. FFmpeg decodes the input to outputPath\name.wav, and then SoX turns
        /// that .wav into outputPath\name.raw. FFmpeg runs before the existing-output check, so the
        /// temporary .wav is produced and then deleted even when the .raw is already there.
        /// </summary>
        private int convertWma(conversionItem item, Process process, ProcessStartInfo task, string outputPath)
        {
            string input, output, temp;
            int errors = 0;

            setListStatus(item, "Converting");
            input = item.file;
            temp = String.Format("{0}\\{1}.wav", outputPath, Path.GetFileNameWithoutExtension(input));
            task.Arguments = String.Format(@"/C FFmpeg\ffmpeg -i ""{0}"" ""{1}""", input, temp);

            process.StartInfo = task;
            process.Start();
            process.WaitForExit();
            process.Close();

            // The temp file keeps the input's base name, so the .raw name matches what convertWav
            // would produce.
            output = String.Format("{0}\\{1}.raw", outputPath, Path.GetFileNameWithoutExtension(temp));
            task.Arguments = String.Format(@"/C SoX\sox ""{0}"" -r 16k -b 16 -c 1 --endian little ""{1}""", temp, output);

            if (File.Exists(output))
            {
                setListStatus(item, "File Exists");

                try
                {
                    File.Delete(temp);
                }
                catch (IOException)
                {
                    sendMessage("ERROR: IOException", "Temporary file could not be deleted.", "Error");
                }

                if (!File.Exists(output))
                {
                    errors++;
                    setListStatus(item, "Failed");
                }
                return errors;
            }

            process.StartInfo = task;
            process.Start();
            process.WaitForExit();
            process.Close();

            // The temporary .wav is removed whatever SoX did. Only IOException is caught; any
            // other exception from Delete propagates.
            try
            {
                File.Delete(temp);
            }
            catch (IOException)
            {
                sendMessage("ERROR: IOException", "Temporary file could not be deleted.", "Error");
            }

            if (!File.Exists(output))
            {
                errors++;
                setListStatus(item, "Failed");
            }
            else
            {
                setListStatus(item, "Converted");
            }

            return errors;
        }

        /// <summary>
        /// Expects parms as [input file, output file]. If the output already exists, it returns at
        /// once: the input is kept and converterSetButton is not called.
        /// </summary>
        public void convertRecording(Object parameters)
        {
            Object[] parms = (Object[])parameters;
            string input = (string)parms[0];
            string output = (string)parms[1];

            Process process = new Process();
            ProcessStartInfo task = new ProcessStartInfo();

            task.WindowStyle = ProcessWindowStyle.Hidden;
            task.FileName = "cmd.exe";
            task.Arguments = String.Format(@"/C SoX\sox ""{0}"" -r 16k -b 16 -c 1 --endian little ""{1}""", input, output);

            if (File.Exists(output))
                return;

            process.StartInfo = task;
            process.Start();
            process.WaitForExit();
            process.Close();

            try
            {
                File.Delete(input);
            }
            catch (IOException)
            {
                sendMessage("ERROR: IOException", "Temporary file could not be deleted.", "Error");
            }

            main.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    main.converterSetButton("Ready to Record.\nPlayback disabled because there is no recording.\nFile saved to Output folder.");
                }));
        }

        /// <summary>
        /// Scans backward to the last backslash and cuts it and everything after it, so
        /// "C:\dir\file.wav" becomes "C:\dir". A path with no backslash is returned unchanged, and
        /// index 0 is never checked.
        /// </summary>
        public string pathWithoutFile(string path)
        {
            int length = path.Length;

            for (int count = length - 1; count > 0; count--)
            {
                if (path[count] == '\\')
                {
                    path = path.Remove(count, length - count);
                    break;
                }
            }

            return path;
        }

        /// <summary>
        /// The item is updated on the calling thread. Invoke then blocks until the window has
        /// refreshed that item.
        /// </summary>
        public void setListStatus(conversionItem item, string status)
        {
            item.status = status;

            main.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    main.converterSetStatus(item);
                }));
        }

        private void sendMessage(string headline, string message, string type)
        {
            MessageBoxImage image;
            MessageBoxButton button = MessageBoxButton.OK;

            // Any type other than the three listed shows no icon; the button is always OK.
            switch (type)
            {
                case "Error":
                    image = MessageBoxImage.Error;
                    break;

                case "Warning":
                    image = MessageBoxImage.Warning;
                    break;

                case "Information":
                    image = MessageBoxImage.Information;
                    break;

                default:
                    image = MessageBoxImage.None;
                    break;
            }

            MessageBox.Show(message, headline, button, image);
        }
    }
}
