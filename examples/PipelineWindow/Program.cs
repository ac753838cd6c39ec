/*
 * Plays a GStreamer pipeline description inside a window's black panel and shows the outcome in a
 * label along the bottom. The description and the presenter name come from the first two
 * arguments, with defaults. Once the form is shown, a background thread checks, builds, launches
 * and plays the pipeline against the panel's window handle. It then posts "playing" or a failure
 * text back to the label's thread, and closing the form disposes the engine.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using CustomControlsNameSpace;
using GstreamerNET;

namespace PipelineWindow {
    /// <summary>
    /// Plays a GStreamer description in a panel through GStreamerNET; the status line is written
    /// from a worker thread.
    /// </summary>
    internal static class Program {
        /// <summary>
        /// The text overlay is named presenter so that the presenter name passed to PlayPipeline
        /// has an element to land on.
        /// </summary>
        private const string DefaultDescription = "videotestsrc pattern=ball ! textoverlay name=presenter font-desc=\"Sans 28\" ! videoconvert ! ximagesink";

        [STAThread]
        private static void Main (string[] args) {
            string description = args.Length > 0 ? args[0] : DefaultDescription;
            string presenterName = args.Length > 1 ? args[1] : "Presenter";

            var form = new Form { Text = "Pipeline window", ClientSize = new Size (640, 504) };
            var panel = new Panel { Dock = DockStyle.Fill, BackColor = Color.Black };
            var status = new Label { Dock = DockStyle.Bottom, Height = 24, Text = "starting" };
            form.Controls.Add (panel);
            form.Controls.Add (status);

            var engine = new GStreamerNET ("", false, "", "", "", "", "", "");
            form.FormClosed += (sender, e) => engine.Dispose ();
            form.Shown += (sender, e) => {
                // Read on the UI thread before the worker starts, since the handle belongs to that
                // thread.
                IntPtr window = panel.Handle;
                var worker = new Thread (() => {
                    string text = "the description failed: " + description;
                    if (engine.TestPipeline (description, window) && engine.SetupPipeline (description, window)) {
                        engine.LaunchPipeline ();
                        if (engine.PlayPipeline ("", 0, 0, presenterName, 0, 0)) {
                            text = "playing";
                        }
                    }
                    status.InvokeIfRequired (c => c.Text = text);
                });
                worker.IsBackground = true;
                worker.Start ();
            };
            Application.Run (form);
        }
    }
}
