// Stand-in for the engine's native half (Gstreamer.GStreamerEx and the NativeEngine functions
// that GStreamerNET calls), which can't be had here. It is compiled into GstreamerNET.dll and
// hands the pipeline work on to Debian's GStreamer 1.0. The Windows engine's screen capture, logs,
// encryption, camera and display drivers are not rebuilt: their settings are taken and kept out,
// as each member says.
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Gstreamer {
    /// <summary>
    /// The engine's state, laid in the native block that GStreamerNET allocates.
    /// </summary>
    [StructLayout (LayoutKind.Sequential)]
    public struct GStreamerEx {
        /// <summary>
        /// The current pipeline (a GstElement*), or zero when there is none.
        /// </summary>
        public IntPtr pipeline;
    }
}

namespace GstreamerNET {
    internal static unsafe class NativeEngine {
        private const string Gst = "libgstreamer-1.0.so.0";
        private const string GstVideo = "libgstvideo-1.0.so.0";
        private const string GstApp = "libgstapp-1.0.so.0";
        private const string GstNet = "libgstnet-1.0.so.0";
        private const string GLib = "libglib-2.0.so.0";

        // GstState and GstStateChangeReturn values.
        private const int StateNull = 1, StatePaused = 3, StatePlaying = 4;
        private const int ChangeFailure = 0, ChangeSuccess = 1, ChangeNoPreroll = 3;
        private const ulong Second = 1000000000UL, ClockTimeNone = ulong.MaxValue;
        private const uint BufferFlagDeltaUnit = 1u << 13;

        /// <summary>
        /// The head of a GstBuffer, for the fields that GStreamer's C macros set.
        /// </summary>
        [StructLayout (LayoutKind.Sequential)]
        private struct GstBuffer {
            public IntPtr type;
            public int refcount, lockstate;
            public uint flags;
            public IntPtr copy, dispose, free;
            public uint privUint;
            public IntPtr privPointer, pool;
            public ulong pts, dts, duration, offset, offsetEnd;
        }

        [DllImport (Gst)] private static extern void gst_init (IntPtr argc, IntPtr argv);
        [DllImport (Gst)] private static extern IntPtr gst_parse_launch (sbyte* description, out IntPtr error);
        [DllImport (Gst)] private static extern IntPtr gst_object_ref_sink (IntPtr obj);
        [DllImport (Gst)] private static extern void gst_object_unref (IntPtr obj);
        [DllImport (Gst)] private static extern void gst_mini_object_unref (IntPtr obj);
        [DllImport (Gst)] private static extern int gst_element_set_state (IntPtr element, int state);
        [DllImport (Gst)] private static extern int gst_element_get_state (IntPtr element, out int state, out int pending, ulong timeout);
        [DllImport (Gst)] private static extern void gst_element_set_base_time (IntPtr element, ulong time);
        [DllImport (Gst)] private static extern void gst_element_set_start_time (IntPtr element, ulong time);
        [DllImport (Gst)] private static extern void gst_pipeline_use_clock (IntPtr pipeline, IntPtr clock);
        [DllImport (Gst)] private static extern IntPtr gst_bin_get_by_name (IntPtr bin, string name);
        [DllImport (Gst)] private static extern IntPtr gst_bin_get_by_interface (IntPtr bin, IntPtr type);
        [DllImport (Gst)] private static extern void gst_util_set_object_arg (IntPtr obj, string name, string value);
        [DllImport (Gst)] private static extern IntPtr gst_caps_from_string (string caps);
        [DllImport (Gst)] private static extern IntPtr gst_buffer_new_memdup (byte* data, UIntPtr size);
        [DllImport (GstVideo)] private static extern IntPtr gst_video_overlay_get_type ();
        [DllImport (GstVideo)] private static extern void gst_video_overlay_set_window_handle (IntPtr overlay, UIntPtr handle);
        [DllImport (GstVideo)] private static extern void gst_video_overlay_expose (IntPtr overlay);
        [DllImport (GstApp)] private static extern void gst_app_src_set_caps (IntPtr appsrc, IntPtr caps);
        [DllImport (GstApp)] private static extern int gst_app_src_push_buffer (IntPtr appsrc, IntPtr buffer);
        [DllImport (GstApp)] private static extern ulong gst_app_src_get_current_level_bytes (IntPtr appsrc);
        [DllImport (GstNet)] private static extern IntPtr gst_net_client_clock_new (string name, sbyte* remoteAddress, int remotePort, ulong baseTime);
        [DllImport (GLib)] private static extern void g_error_free (IntPtr error);

        public static void* @new (uint size) {
            byte* block = (byte*)Marshal.AllocHGlobal ((int)size);
            for (uint i = 0; i < size; i++) {
                block[i] = 0;
            }
            return block;
        }

        public static void delete (void* block) {
            Marshal.FreeHGlobal ((IntPtr)block);
        }

        /// <summary>
        /// Starts GStreamer (gst_init does so once) and clears the block. The registry key, app-data
        /// folder, crypto key and nonce, pipeline type, session time and named pipe serve the
        /// Windows engine's capture, logs and encryption, which this stand-in does not rebuild.
        /// </summary>
        public static Gstreamer.GStreamerEx* Construct (Gstreamer.GStreamerEx* engine, sbyte* installRegKey, bool regKeyCurrentUser, sbyte* subFolderAppDataPath, sbyte* cryptoKey, sbyte* cryptoNonce, sbyte* pipelineType, sbyte* startSessionDatetime, sbyte* communicationNamedPipe) {
            gst_init (IntPtr.Zero, IntPtr.Zero);
            *engine = default (Gstreamer.GStreamerEx);
            return engine;
        }

        /// <summary>
        /// Width, height and frame rate size the Windows engine's screen capture: kept out here.
        /// </summary>
        public static Gstreamer.GStreamerEx* Construct (Gstreamer.GStreamerEx* engine, sbyte* installRegKey, bool regKeyCurrentUser, sbyte* subFolderAppDataPath, sbyte* cryptoKey, sbyte* cryptoNonce, int width, int height, int framerate, sbyte* pipelineType, sbyte* startSessionDatetime, sbyte* communicationNamedPipe) {
            return Construct (engine, installRegKey, regKeyCurrentUser, subFolderAppDataPath, cryptoKey, cryptoNonce, pipelineType, startSessionDatetime, communicationNamedPipe);
        }

        /// <summary>
        /// The screen index picks the Windows engine's captured screen: kept out here.
        /// </summary>
        public static Gstreamer.GStreamerEx* Construct (Gstreamer.GStreamerEx* engine, sbyte* installRegKey, bool regKeyCurrentUser, sbyte* subFolderAppDataPath, sbyte* cryptoKey, sbyte* cryptoNonce, int width, int height, int framerate, sbyte* pipelineType, sbyte* startSessionDatetime, sbyte* communicationNamedPipe, int screenIndex) {
            return Construct (engine, installRegKey, regKeyCurrentUser, subFolderAppDataPath, cryptoKey, cryptoNonce, pipelineType, startSessionDatetime, communicationNamedPipe);
        }

        public static void Destruct (Gstreamer.GStreamerEx* engine) {
            if (engine->pipeline != IntPtr.Zero) {
                gst_element_set_state (engine->pipeline, StateNull);
                gst_object_unref (engine->pipeline);
                engine->pipeline = IntPtr.Zero;
            }
        }

        public static bool SetupPipeline (Gstreamer.GStreamerEx* engine, sbyte* pipelineString) {
            return SetupPipeline (engine, pipelineString, 0u);
        }

        public static bool SetupPipeline (Gstreamer.GStreamerEx* engine, sbyte* pipelineString, uint windowId) {
            Destruct (engine);
            engine->pipeline = Parse (pipelineString, windowId);
            return engine->pipeline != IntPtr.Zero;
        }

        /// <summary>
        /// The camera is a device this machine lacks: its name is kept out.
        /// </summary>
        public static bool SetupPipeline (Gstreamer.GStreamerEx* engine, sbyte* pipelineString, uint windowId, sbyte* cameraName) {
            return SetupPipeline (engine, pipelineString, windowId);
        }

        /// <summary>
        /// The pipeline follows the hub's network clock on that port, with that base time.
        /// </summary>
        public static bool SetupPipeline (Gstreamer.GStreamerEx* engine, sbyte* pipelineString, uint windowId, ulong port, ulong basetime, sbyte* hubIP) {
            if (!SetupPipeline (engine, pipelineString, windowId)) {
                return false;
            }
            IntPtr clock = gst_net_client_clock_new ("hub", hubIP, (int)port, basetime);
            gst_pipeline_use_clock (engine->pipeline, clock);
            gst_element_set_base_time (engine->pipeline, basetime);
            gst_element_set_start_time (engine->pipeline, ClockTimeNone);
            gst_object_unref (clock);
            return true;
        }

        /// <summary>
        /// The camera is a device this machine lacks: its name is kept out.
        /// </summary>
        public static bool SetupPipeline (Gstreamer.GStreamerEx* engine, sbyte* pipelineString, uint windowId, sbyte* cameraName, ulong port, ulong basetime, sbyte* hubIP) {
            return SetupPipeline (engine, pipelineString, windowId, port, basetime, hubIP);
        }

        public static bool TestPipeline (Gstreamer.GStreamerEx* engine, sbyte* pipelineString) {
            return TestPipeline (engine, pipelineString, 0u);
        }

        /// <summary>
        /// Brings a separate pipeline to PAUSED and releases it; the current one is untouched.
        /// </summary>
        public static bool TestPipeline (Gstreamer.GStreamerEx* engine, sbyte* pipelineString, uint windowId) {
            IntPtr pipeline = Parse (pipelineString, windowId);
            if (pipeline == IntPtr.Zero) {
                return false;
            }
            bool paused = gst_element_set_state (pipeline, StatePaused) != ChangeFailure;
            if (paused) {
                int state, pending;
                int change = gst_element_get_state (pipeline, out state, out pending, 5 * Second);
                paused = change == ChangeSuccess || change == ChangeNoPreroll;
            }
            gst_element_set_state (pipeline, StateNull);
            gst_object_unref (pipeline);
            return paused;
        }

        public static void LaunchPipeline (Gstreamer.GStreamerEx* engine) {
            SetState (engine, StatePlaying);
        }

        public static void StopPipeline (Gstreamer.GStreamerEx* engine) {
            SetState (engine, StateNull);
        }

        public static bool PlayPipeline (Gstreamer.GStreamerEx* engine, bool isPresentationPipeline) {
            return SetState (engine, StatePlaying);
        }

        public static bool PlayPipeline (Gstreamer.GStreamerEx* engine, sbyte* filename, int logoLocationX, int logoLocationY, sbyte* presenterNameText, int textDeltaX, int textDeltaY) {
            SetLogoAndPresenter (engine, filename, logoLocationX, logoLocationY, presenterNameText, textDeltaX, textDeltaY);
            return SetState (engine, StatePlaying);
        }

        public static bool PausePipeline (Gstreamer.GStreamerEx* engine, bool isPresentationPipeline, bool isPausingToRestartEncoder) {
            return SetState (engine, StatePaused);
        }

        public static bool PausePipeline (Gstreamer.GStreamerEx* engine, sbyte* filename, int logoLocationX, int logoLocationY, sbyte* presenterNameText, int textDeltaX, int textDeltaY) {
            SetLogoAndPresenter (engine, filename, logoLocationX, logoLocationY, presenterNameText, textDeltaX, textDeltaY);
            return SetState (engine, StatePaused);
        }

        public static void SetPointerPosition (Gstreamer.GStreamerEx* engine, int x, int y) {
            Set (engine, "pointer", "offset-x", Number (x), "offset-y", Number (y));
        }

        public static void SetPointerOverlay (Gstreamer.GStreamerEx* engine, sbyte* filename, int width, int height) {
            Set (engine, "pointer", "location", Text (filename), "overlay-width", Number (width), "overlay-height", Number (height));
        }

        public static void SetOSDInfoOverlay (Gstreamer.GStreamerEx* engine, sbyte* logoFilename, int logoLocationX, int logoLocationY, sbyte* presenterNameText, int textDeltaX, int textDeltaY, sbyte* textBackgroundFilename) {
            SetLogoAndPresenter (engine, logoFilename, logoLocationX, logoLocationY, presenterNameText, textDeltaX, textDeltaY);
            Set (engine, "textbackground", "location", Text (textBackgroundFilename));
        }

        public static void SetWatchdogTimeout (Gstreamer.GStreamerEx* engine, int seconds) {
            Set (engine, "watchdog", "timeout", Number (seconds * 1000));
        }

        /// <summary>
        /// The display drivers are devices this machine lacks: no user is kept.
        /// </summary>
        public static void AddDriverUser (Gstreamer.GStreamerEx* engine, sbyte* driverNamedPipe, bool isKernelDriver) {
        }

        /// <summary>
        /// The display drivers are devices this machine lacks: no user is kept.
        /// </summary>
        public static void RemoveDriverUser (Gstreamer.GStreamerEx* engine, sbyte* driverNamedPipe) {
        }

        public static void SetUndockOverlay (Gstreamer.GStreamerEx* engine, sbyte* filename) {
            Set (engine, "undock", "location", Text (filename));
        }

        public static bool SetAudioCaps (Gstreamer.GStreamerEx* engine, int appsrcIdentifier, int channels, int samplesPerSec, int bitsPerSample) {
            IntPtr appsrc = AudioSource (engine, appsrcIdentifier, channels, samplesPerSec, bitsPerSample);
            if (appsrc == IntPtr.Zero) {
                return false;
            }
            gst_object_unref (appsrc);
            return true;
        }

        /// <summary>
        /// The delay serves the Windows engine's capture timing: kept out here.
        /// </summary>
        public static bool PushAudioBuffer (Gstreamer.GStreamerEx* engine, byte* buffer, int lenght, int appsrcIdentifier, int delay, int channels, int samplesPerSec, int bitsPerSample) {
            IntPtr appsrc = AudioSource (engine, appsrcIdentifier, channels, samplesPerSec, bitsPerSample);
            if (appsrc == IntPtr.Zero) {
                return false;
            }
            int flow = gst_app_src_push_buffer (appsrc, gst_buffer_new_memdup (buffer, (UIntPtr)lenght));
            gst_object_unref (appsrc);
            return flow == 0;
        }

        /// <summary>
        /// The times come in 100 ns units.
        /// </summary>
        public static void PushH264Buffer (Gstreamer.GStreamerEx* engine, byte* buffer, int bufferSize, long hnsBufferTime, long hnsBufferDuration, bool keyFrame, int maxQueuedBytes) {
            IntPtr appsrc = Element (engine, "h264");
            if (appsrc == IntPtr.Zero) {
                return;
            }
            if (gst_app_src_get_current_level_bytes (appsrc) <= (ulong)maxQueuedBytes) {
                IntPtr copy = gst_buffer_new_memdup (buffer, (UIntPtr)bufferSize);
                GstBuffer* head = (GstBuffer*)copy;
                head->pts = (ulong)hnsBufferTime * 100;
                head->duration = (ulong)hnsBufferDuration * 100;
                if (!keyFrame) {
                    head->flags |= BufferFlagDeltaUnit;
                }
                gst_app_src_push_buffer (appsrc, copy);
            }
            gst_object_unref (appsrc);
        }

        public static void ExposeSink (Gstreamer.GStreamerEx* engine) {
            if (engine->pipeline == IntPtr.Zero) {
                return;
            }
            IntPtr overlay = gst_bin_get_by_interface (engine->pipeline, gst_video_overlay_get_type ());
            if (overlay != IntPtr.Zero) {
                gst_video_overlay_expose (overlay);
                gst_object_unref (overlay);
            }
        }

        public static void SetSpeakersVolume (Gstreamer.GStreamerEx* engine, int volume) {
            Set (engine, "speakers", "volume", (volume / 100.0).ToString (CultureInfo.InvariantCulture));
        }

        public static void SetMicrophoneVolume (Gstreamer.GStreamerEx* engine, int volume) {
            Set (engine, "microphone", "volume", (volume / 100.0).ToString (CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Parses a description; a parse error, even with a partial pipeline, gives zero. A window
        /// id other than 0 goes to the pipeline's video overlay element.
        /// </summary>
        private static IntPtr Parse (sbyte* pipelineString, uint windowId) {
            IntPtr error;
            IntPtr pipeline = gst_parse_launch (pipelineString, out error);
            if (pipeline != IntPtr.Zero) {
                gst_object_ref_sink (pipeline);
            }
            if (error != IntPtr.Zero) {
                g_error_free (error);
                if (pipeline != IntPtr.Zero) {
                    gst_object_unref (pipeline);
                }
                return IntPtr.Zero;
            }
            if (pipeline != IntPtr.Zero && windowId != 0) {
                IntPtr overlay = gst_bin_get_by_interface (pipeline, gst_video_overlay_get_type ());
                if (overlay != IntPtr.Zero) {
                    gst_video_overlay_set_window_handle (overlay, (UIntPtr)windowId);
                    gst_object_unref (overlay);
                }
            }
            return pipeline;
        }

        /// <summary>
        /// The appsrc audio&lt;appsrcIdentifier&gt; with its caps set to that raw audio format (a
        /// reference to release), or zero when the pipeline has none.
        /// </summary>
        private static IntPtr AudioSource (Gstreamer.GStreamerEx* engine, int appsrcIdentifier, int channels, int samplesPerSec, int bitsPerSample) {
            IntPtr appsrc = Element (engine, "audio" + Number (appsrcIdentifier));
            if (appsrc != IntPtr.Zero) {
                string format = bitsPerSample == 8 ? "U8" : "S" + Number (bitsPerSample) + "LE";
                IntPtr caps = gst_caps_from_string ("audio/x-raw,format=" + format + ",layout=interleaved,channels=" + Number (channels) + ",rate=" + Number (samplesPerSec));
                gst_app_src_set_caps (appsrc, caps);
                gst_mini_object_unref (caps);
            }
            return appsrc;
        }

        private static bool SetState (Gstreamer.GStreamerEx* engine, int state) {
            return engine->pipeline != IntPtr.Zero && gst_element_set_state (engine->pipeline, state) != ChangeFailure;
        }

        private static void SetLogoAndPresenter (Gstreamer.GStreamerEx* engine, sbyte* filename, int logoLocationX, int logoLocationY, sbyte* presenterNameText, int textDeltaX, int textDeltaY) {
            Set (engine, "logo", "location", Text (filename), "offset-x", Number (logoLocationX), "offset-y", Number (logoLocationY));
            Set (engine, "presenter", "text", Text (presenterNameText), "deltax", Number (textDeltaX), "deltay", Number (textDeltaY));
        }

        /// <summary>
        /// The element of that name in the current pipeline (a reference to release), or zero.
        /// </summary>
        private static IntPtr Element (Gstreamer.GStreamerEx* engine, string name) {
            return engine->pipeline == IntPtr.Zero ? IntPtr.Zero : gst_bin_get_by_name (engine->pipeline, name);
        }

        /// <summary>
        /// Sets properties, given as name and text pairs, on the named element, if there is one.
        /// </summary>
        private static void Set (Gstreamer.GStreamerEx* engine, string name, params string[] properties) {
            IntPtr element = Element (engine, name);
            if (element == IntPtr.Zero) {
                return;
            }
            for (int i = 0; i < properties.Length; i += 2) {
                gst_util_set_object_arg (element, properties[i], properties[i + 1]);
            }
            gst_object_unref (element);
        }

        private static string Text (sbyte* text) {
            return Marshal.PtrToStringAnsi ((IntPtr)text) ?? "";
        }

        private static string Number (int value) {
            return value.ToString (CultureInfo.InvariantCulture);
        }
    }
}
