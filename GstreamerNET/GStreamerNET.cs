/*
 * Wraps one native engine object in a managed, disposable class. Each constructor copies its
 * string arguments into ANSI buffers, allocates and constructs the native instance, and frees the
 * buffers whether construction returned or threw. Each engine method then takes the single shared
 * mutex and reads the native pointer. It forwards its arguments to the matching NativeEngine call
 * only when that pointer is non-null, frees any temporary strings and releases the mutex. Dispose
 * destroys the native object and clears the pointer under the same mutex, so any later call does
 * nothing and returns false where a result is expected.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace GstreamerNET {
    /// <summary>
    /// Managed owner of one native engine instance. Calls that set up, test, launch, stop, play or
    /// pause a pipeline, plus overlay, pointer and watchdog changes, run under
    /// m_mutexStartStopPipeline. Driver, undock, audio, H.264 and volume calls take it too, so that
    /// no call reaches the native object while Dispose releases it.
    /// </summary>
    public class GStreamerNET : IDisposable {
        /// <summary>
        /// Pointer to the native instance. It is null when the raw allocation returned null, and
        /// again after ReleaseNativeInstance. Every method reads it only while holding
        /// m_mutexStartStopPipeline and skips the native call when it is null.
        /// </summary>
        public unsafe Gstreamer.GStreamerEx* m_gstreamer;
        /// <summary>
        /// Created in each constructor before the native object exists, so every later method can
        /// wait on it. As a System.Threading.Mutex it is owned by a thread: the thread that calls
        /// WaitOne must be the one that calls ReleaseMutex, and that same thread may enter it again
        /// recursively.
        /// </summary>
        public Mutex m_mutexStartStopPipeline;

        /// <summary>
        /// Basic form. It copies each string argument to ANSI, passes them with regKeyCurrentUser
        /// to the native Construct, and keeps whatever pointer Construct returns as the instance.
        /// </summary>
        public unsafe GStreamerNET (string installRegKey, [MarshalAs (UnmanagedType.U1)] bool regKeyCurrentUser, string subFolderAppDataPath, string cryptoKey, string cryptoNonce, string pipelineType, string startSessionDatetime, string communicationNamedPipe) {
            checked {
                // Starts null; it is set from instance only after construction and the buffer
                // frees have finished.
                this.m_gstreamer = (Gstreamer.GStreamerEx*)0;
                this.m_mutexStartStopPipeline = new Mutex ();
                // Each string becomes its own zero-terminated ANSI copy in unmanaged memory. The
                // sbyte* view is what the native signatures take, and the IntPtr is kept so the
                // copy can be freed afterwards.
                IntPtr installRegKeyHandle = Marshal.StringToHGlobalAnsi (installRegKey);
                sbyte* installRegKeyPtr = (sbyte*)((void*)installRegKeyHandle);
                IntPtr subFolderHandle = Marshal.StringToHGlobalAnsi (subFolderAppDataPath);
                sbyte* subFolderPtr = (sbyte*)((void*)subFolderHandle);
                IntPtr cryptoKeyHandle = Marshal.StringToHGlobalAnsi (cryptoKey);
                sbyte* cryptoKeyPtr = (sbyte*)((void*)cryptoKeyHandle);
                IntPtr cryptoNonceHandle = Marshal.StringToHGlobalAnsi (cryptoNonce);
                sbyte* cryptoNoncePtr = (sbyte*)((void*)cryptoNonceHandle);
                IntPtr pipelineTypeHandle = Marshal.StringToHGlobalAnsi (pipelineType);
                sbyte* pipelineTypePtr = (sbyte*)((void*)pipelineTypeHandle);
                IntPtr startSessionHandle = Marshal.StringToHGlobalAnsi (startSessionDatetime);
                sbyte* startSessionPtr = (sbyte*)((void*)startSessionHandle);
                IntPtr namedPipeHandle = Marshal.StringToHGlobalAnsi (communicationNamedPipe);
                sbyte* namedPipePtr = (sbyte*)((void*)namedPipeHandle);
                // The native object is allocated as a raw block of 1028 bytes and then handed to
                // NativeEngine.Construct, so this size and that call must stay in step.
                Gstreamer.GStreamerEx* ptr = (Gstreamer.GStreamerEx*)NativeEngine.@new (1028u);
                Gstreamer.GStreamerEx* instance;
                bool constructed = false;
                try {
                    // When the raw allocation returned null, Construct is skipped and instance
                    // stays null. The wrapper is still built, but every later call becomes a no-op
                    // that returns false where it has a result.
                    if (ptr != null) {
                        instance = NativeEngine.Construct (ptr, installRegKeyPtr, regKeyCurrentUser, subFolderPtr, cryptoKeyPtr, cryptoNoncePtr, pipelineTypePtr, startSessionPtr, namedPipePtr);
                        constructed = true;
                    } else {
                        instance = (Gstreamer.GStreamerEx*)0;
                        // Marked as constructed even though nothing was built, so the finally
                        // block does not hand the null block to NativeEngine.delete.
                        constructed = true;
                    }
                } finally {
                    // The flag is set only after NativeEngine.Construct returns normally; if it
                    // throws, the raw block is handed back to NativeEngine.delete before the
                    // exception leaves the constructor.
                    if (!constructed) {
                        NativeEngine.delete ((void*)ptr);
                    }
                    // These buffers are freed whether Construct returned or threw. The native side
                    // therefore has them only for the length of the call and must copy anything it
                    // keeps.
                    Marshal.FreeHGlobal (installRegKeyHandle);
                    Marshal.FreeHGlobal (subFolderHandle);
                    Marshal.FreeHGlobal (cryptoKeyHandle);
                    Marshal.FreeHGlobal (cryptoNonceHandle);
                    Marshal.FreeHGlobal (pipelineTypeHandle);
                    Marshal.FreeHGlobal (startSessionHandle);
                    Marshal.FreeHGlobal (namedPipeHandle);
                }
                // Reached only after Construct returned normally. The pointer Construct returns,
                // not the raw block, becomes the instance used by every later call.
                this.m_gstreamer = instance;
                // Keeps this object reachable until the pointer has been stored.
                GC.KeepAlive (this);
            }
        }

        /// <summary>
        /// Same steps as the basic constructor. Width, height and framerate are passed straight
        /// through to the matching native Construct overload, with no checks here.
        /// </summary>
        public unsafe GStreamerNET (string installRegKey, [MarshalAs (UnmanagedType.U1)] bool regKeyCurrentUser, string subFolderAppDataPath, string cryptoKey, string cryptoNonce, int width, int height, int framerate, string pipelineType, string startSessionDatetime, string communicationNamedPipe) {
            checked {
                this.m_gstreamer = (Gstreamer.GStreamerEx*)0;
                this.m_mutexStartStopPipeline = new Mutex ();
                IntPtr installRegKeyHandle = Marshal.StringToHGlobalAnsi (installRegKey);
                sbyte* installRegKeyPtr = (sbyte*)((void*)installRegKeyHandle);
                IntPtr subFolderHandle = Marshal.StringToHGlobalAnsi (subFolderAppDataPath);
                sbyte* subFolderPtr = (sbyte*)((void*)subFolderHandle);
                IntPtr cryptoKeyHandle = Marshal.StringToHGlobalAnsi (cryptoKey);
                sbyte* cryptoKeyPtr = (sbyte*)((void*)cryptoKeyHandle);
                IntPtr cryptoNonceHandle = Marshal.StringToHGlobalAnsi (cryptoNonce);
                sbyte* cryptoNoncePtr = (sbyte*)((void*)cryptoNonceHandle);
                IntPtr pipelineTypeHandle = Marshal.StringToHGlobalAnsi (pipelineType);
                sbyte* pipelineTypePtr = (sbyte*)((void*)pipelineTypeHandle);
                IntPtr startSessionHandle = Marshal.StringToHGlobalAnsi (startSessionDatetime);
                sbyte* startSessionPtr = (sbyte*)((void*)startSessionHandle);
                IntPtr namedPipeHandle = Marshal.StringToHGlobalAnsi (communicationNamedPipe);
                sbyte* namedPipePtr = (sbyte*)((void*)namedPipeHandle);
                // Same allocation size as the other constructors, since all three build the same
                // native type through NativeEngine.Construct.
                Gstreamer.GStreamerEx* ptr = (Gstreamer.GStreamerEx*)NativeEngine.@new (1028u);
                Gstreamer.GStreamerEx* instance;
                bool constructed = false;
                try {
                    if (ptr != null) {
                        instance = NativeEngine.Construct (ptr, installRegKeyPtr, regKeyCurrentUser, subFolderPtr, cryptoKeyPtr, cryptoNoncePtr, width, height, framerate, pipelineTypePtr, startSessionPtr, namedPipePtr);
                        constructed = true;
                    } else {
                        instance = (Gstreamer.GStreamerEx*)0;
                        constructed = true;
                    }
                } finally {
                    if (!constructed) {
                        NativeEngine.delete ((void*)ptr);
                    }
                    Marshal.FreeHGlobal (installRegKeyHandle);
                    Marshal.FreeHGlobal (subFolderHandle);
                    Marshal.FreeHGlobal (cryptoKeyHandle);
                    Marshal.FreeHGlobal (cryptoNonceHandle);
                    Marshal.FreeHGlobal (pipelineTypeHandle);
                    Marshal.FreeHGlobal (startSessionHandle);
                    Marshal.FreeHGlobal (namedPipeHandle);
                }
                this.m_gstreamer = instance;
                GC.KeepAlive (this);
            }
        }

        /// <summary>
        /// Same as the sized constructor, with screenIndex passed through as the last Construct
        /// argument.
        /// </summary>
        public unsafe GStreamerNET (string installRegKey, [MarshalAs (UnmanagedType.U1)] bool regKeyCurrentUser, string subFolderAppDataPath, string cryptoKey, string cryptoNonce, int width, int height, int framerate, string pipelineType, string startSessionDatetime, string communicationNamedPipe, int screenIndex) {
            checked {
                this.m_gstreamer = (Gstreamer.GStreamerEx*)0;
                this.m_mutexStartStopPipeline = new Mutex ();
                IntPtr installRegKeyHandle = Marshal.StringToHGlobalAnsi (installRegKey);
                sbyte* installRegKeyPtr = (sbyte*)((void*)installRegKeyHandle);
                IntPtr subFolderHandle = Marshal.StringToHGlobalAnsi (subFolderAppDataPath);
                sbyte* subFolderPtr = (sbyte*)((void*)subFolderHandle);
                IntPtr cryptoKeyHandle = Marshal.StringToHGlobalAnsi (cryptoKey);
                sbyte* cryptoKeyPtr = (sbyte*)((void*)cryptoKeyHandle);
                IntPtr cryptoNonceHandle = Marshal.StringToHGlobalAnsi (cryptoNonce);
                sbyte* cryptoNoncePtr = (sbyte*)((void*)cryptoNonceHandle);
                IntPtr pipelineTypeHandle = Marshal.StringToHGlobalAnsi (pipelineType);
                sbyte* pipelineTypePtr = (sbyte*)((void*)pipelineTypeHandle);
                IntPtr startSessionHandle = Marshal.StringToHGlobalAnsi (startSessionDatetime);
                sbyte* startSessionPtr = (sbyte*)((void*)startSessionHandle);
                IntPtr namedPipeHandle = Marshal.StringToHGlobalAnsi (communicationNamedPipe);
                sbyte* namedPipePtr = (sbyte*)((void*)namedPipeHandle);
                Gstreamer.GStreamerEx* ptr = (Gstreamer.GStreamerEx*)NativeEngine.@new (1028u);
                Gstreamer.GStreamerEx* instance;
                bool constructed = false;
                try {
                    if (ptr != null) {
                        instance = NativeEngine.Construct (ptr, installRegKeyPtr, regKeyCurrentUser, subFolderPtr, cryptoKeyPtr, cryptoNoncePtr, width, height, framerate, pipelineTypePtr, startSessionPtr, namedPipePtr, screenIndex);
                        constructed = true;
                    } else {
                        instance = (Gstreamer.GStreamerEx*)0;
                        constructed = true;
                    }
                } finally {
                    if (!constructed) {
                        NativeEngine.delete ((void*)ptr);
                    }
                    Marshal.FreeHGlobal (installRegKeyHandle);
                    Marshal.FreeHGlobal (subFolderHandle);
                    Marshal.FreeHGlobal (cryptoKeyHandle);
                    Marshal.FreeHGlobal (cryptoNonceHandle);
                    Marshal.FreeHGlobal (pipelineTypeHandle);
                    Marshal.FreeHGlobal (startSessionHandle);
                    Marshal.FreeHGlobal (namedPipeHandle);
                }
                this.m_gstreamer = instance;
                GC.KeepAlive (this);
            }
        }

        /// <summary>
        /// Destroys the native instance at most once. After the first call the pointer is null, so
        /// a second call only takes and releases the mutex and skips Destruct and delete.
        /// </summary>
        private unsafe void ReleaseNativeInstance () {
            checked {
                // Release takes the same mutex as every other call, so the native object cannot be
                // torn down while one of those calls is running on another thread.
                this.m_mutexStartStopPipeline.WaitOne ();
                Gstreamer.GStreamerEx* gstreamer = this.m_gstreamer;
                if (gstreamer != null) {
                    // NativeEngine.Destruct runs on the live handle before NativeEngine.delete
                    // returns its memory; this order must be kept.
                    NativeEngine.Destruct (gstreamer);
                    NativeEngine.delete ((void*)gstreamer);
                }
                // Cleared before the mutex is released. Any call waiting on the mutex then sees
                // null and skips its native call instead of using freed memory.
                this.m_gstreamer = (Gstreamer.GStreamerEx*)0;
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
            }
        }

        /// <summary>
        /// Builds a pipeline from a textual description. The string is converted before the null
        /// check, so it is allocated and freed even when there is no instance. The result is false
        /// in that case and otherwise whatever the native call returns.
        /// </summary>
        [return: MarshalAs (UnmanagedType.U1)]
        public unsafe bool SetupPipeline (string pipelineString) {
            checked {
                // The mutex is taken before the string conversion and released only after the
                // buffer is freed. The whole call, cleanup included, is therefore serialized with
                // start, stop and release.
                this.m_mutexStartStopPipeline.WaitOne ();
                IntPtr pipelineHandle = Marshal.StringToHGlobalAnsi (pipelineString);
                sbyte* pipelinePtr = (sbyte*)((void*)pipelineHandle);
                bool result = false;
                Gstreamer.GStreamerEx* gstreamer = this.m_gstreamer;
                if (gstreamer != null) {
                    result = NativeEngine.SetupPipeline (gstreamer, pipelinePtr);
                }
                Marshal.FreeHGlobal (pipelineHandle);
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                // GC.KeepAlive at the end of each method keeps this object reachable until the
                // native call and the mutex release are done, so its mutex and pointer field stay
                // in use for the whole call.
                GC.KeepAlive (this);
                return result;
            }
        }

        /// <summary>
        /// Same as the one-argument form, with the window handle given to the native side as a
        /// 32-bit unsigned id.
        /// </summary>
        [return: MarshalAs (UnmanagedType.U1)]
        public unsafe bool SetupPipeline (string pipelineString, IntPtr windowHandle) {
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                IntPtr pipelineHandle = Marshal.StringToHGlobalAnsi (pipelineString);
                sbyte* pipelinePtr = (sbyte*)((void*)pipelineHandle);
                // The int value is reinterpreted as uint in an unchecked context. An int of -1
                // becomes 4294967295, while 65536 stays 65536.
                uint windowId = unchecked ((uint)(int)windowHandle);
                bool result = false;
                Gstreamer.GStreamerEx* gstreamer = this.m_gstreamer;
                if (gstreamer != null) {
                    result = NativeEngine.SetupPipeline (gstreamer, pipelinePtr, windowId);
                }
                Marshal.FreeHGlobal (pipelineHandle);
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
                return result;
            }
        }

        /// <summary>
        /// Adds a camera name, converted and freed in the same way as the pipeline string.
        /// </summary>
        [return: MarshalAs (UnmanagedType.U1)]
        public unsafe bool SetupPipeline (string pipelineString, IntPtr windowHandle, string cameraName) {
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                IntPtr pipelineHandle = Marshal.StringToHGlobalAnsi (pipelineString);
                sbyte* pipelinePtr = (sbyte*)((void*)pipelineHandle);
                IntPtr cameraNameHandle = Marshal.StringToHGlobalAnsi (cameraName);
                sbyte* cameraNamePtr = (sbyte*)((void*)cameraNameHandle);
                uint windowId = unchecked ((uint)(int)windowHandle);
                bool result = false;
                Gstreamer.GStreamerEx* gstreamer = this.m_gstreamer;
                if (gstreamer != null) {
                    result = NativeEngine.SetupPipeline (gstreamer, pipelinePtr, windowId, cameraNamePtr);
                }
                Marshal.FreeHGlobal (pipelineHandle);
                Marshal.FreeHGlobal (cameraNameHandle);
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
                return result;
            }
        }

        /// <summary>
        /// Adds port, basetime and hubIP. The two ulong values go through unchanged, and hubIP is
        /// passed as an ANSI string.
        /// </summary>
        [return: MarshalAs (UnmanagedType.U1)]
        public unsafe bool SetupPipeline (string pipelineString, IntPtr windowHandle, ulong port, ulong basetime, string hubIP) {
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                IntPtr pipelineHandle = Marshal.StringToHGlobalAnsi (pipelineString);
                sbyte* pipelinePtr = (sbyte*)((void*)pipelineHandle);
                IntPtr hubIPHandle = Marshal.StringToHGlobalAnsi (hubIP);
                sbyte* hubIPPtr = (sbyte*)((void*)hubIPHandle);
                uint windowId = unchecked ((uint)(int)windowHandle);
                bool result = false;
                Gstreamer.GStreamerEx* gstreamer = this.m_gstreamer;
                if (gstreamer != null) {
                    result = NativeEngine.SetupPipeline (gstreamer, pipelinePtr, windowId, port, basetime, hubIPPtr);
                }
                Marshal.FreeHGlobal (pipelineHandle);
                Marshal.FreeHGlobal (hubIPHandle);
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
                return result;
            }
        }

        /// <summary>
        /// Combines the camera-name and network overloads. The native argument order is pipeline,
        /// window id, camera, port, basetime, hubIP, which differs from the order of the
        /// conversions below.
        /// </summary>
        [return: MarshalAs (UnmanagedType.U1)]
        public unsafe bool SetupPipeline (string pipelineString, IntPtr windowHandle, string cameraName, ulong port, ulong basetime, string hubIP) {
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                IntPtr pipelineHandle = Marshal.StringToHGlobalAnsi (pipelineString);
                sbyte* pipelinePtr = (sbyte*)((void*)pipelineHandle);
                IntPtr hubIPHandle = Marshal.StringToHGlobalAnsi (hubIP);
                sbyte* hubIPPtr = (sbyte*)((void*)hubIPHandle);
                IntPtr cameraNameHandle = Marshal.StringToHGlobalAnsi (cameraName);
                sbyte* cameraNamePtr = (sbyte*)((void*)cameraNameHandle);
                uint windowId = unchecked ((uint)(int)windowHandle);
                bool result = false;
                Gstreamer.GStreamerEx* gstreamer = this.m_gstreamer;
                if (gstreamer != null) {
                    result = NativeEngine.SetupPipeline (gstreamer, pipelinePtr, windowId, cameraNamePtr, port, basetime, hubIPPtr);
                }
                Marshal.FreeHGlobal (pipelineHandle);
                Marshal.FreeHGlobal (hubIPHandle);
                Marshal.FreeHGlobal (cameraNameHandle);
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
                return result;
            }
        }

        /// <summary>
        /// Same marshaling and locking as SetupPipeline. Returns false without calling native code
        /// when there is no instance.
        /// </summary>
        [return: MarshalAs (UnmanagedType.U1)]
        public unsafe bool TestPipeline (string pipelineString) {
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                IntPtr pipelineHandle = Marshal.StringToHGlobalAnsi (pipelineString);
                sbyte* pipelinePtr = (sbyte*)((void*)pipelineHandle);
                bool result = false;
                Gstreamer.GStreamerEx* gstreamer = this.m_gstreamer;
                if (gstreamer != null) {
                    result = NativeEngine.TestPipeline (gstreamer, pipelinePtr);
                }
                Marshal.FreeHGlobal (pipelineHandle);
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
                return result;
            }
        }

        /// <summary>
        /// Window-handle form of TestPipeline, with the same 32-bit narrowing as the SetupPipeline
        /// overloads.
        /// </summary>
        [return: MarshalAs (UnmanagedType.U1)]
        public unsafe bool TestPipeline (string pipelineString, IntPtr windowHandle) {
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                IntPtr pipelineHandle = Marshal.StringToHGlobalAnsi (pipelineString);
                sbyte* pipelinePtr = (sbyte*)((void*)pipelineHandle);
                uint windowId = unchecked ((uint)(int)windowHandle);
                bool result = false;
                Gstreamer.GStreamerEx* gstreamer = this.m_gstreamer;
                if (gstreamer != null) {
                    result = NativeEngine.TestPipeline (gstreamer, pipelinePtr, windowId);
                }
                Marshal.FreeHGlobal (pipelineHandle);
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
                return result;
            }
        }

        /// <summary>
        /// Returns nothing. With no instance it only takes and releases the mutex.
        /// </summary>
        public unsafe void LaunchPipeline () {
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                Gstreamer.GStreamerEx* gstreamer = this.m_gstreamer;
                if (gstreamer != null) {
                    NativeEngine.LaunchPipeline (gstreamer);
                }
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
            }
        }

        /// <summary>
        /// Serialized with LaunchPipeline and ReleaseNativeInstance through the same mutex, so a
        /// stop cannot run partway through a launch on another thread.
        /// </summary>
        public unsafe void StopPipeline () {
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                Gstreamer.GStreamerEx* gstreamer = this.m_gstreamer;
                if (gstreamer != null) {
                    NativeEngine.StopPipeline (gstreamer);
                }
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
            }
        }

        /// <summary>
        /// Unlike SetupPipeline, the strings are converted only inside the null check, so nothing
        /// is allocated when there is no instance. The logo position and text offsets go through
        /// unchanged.
        /// </summary>
        [return: MarshalAs (UnmanagedType.U1)]
        public unsafe bool PlayPipeline (string filename, int logoLocationX, int logoLocationY, string presenterNameText, int textDeltaX, int textDeltaY) {
            bool result = false;
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                if (this.m_gstreamer != null) {
                    IntPtr filenameHandle = Marshal.StringToHGlobalAnsi (filename);
                    sbyte* filenamePtr = (sbyte*)((void*)filenameHandle);
                    // The presenter-name buffer is cast inline in the call. Its IntPtr is kept so
                    // the buffer can be freed once the native call returns.
                    IntPtr presenterNameHandle = Marshal.StringToHGlobalAnsi (presenterNameText);
                    result = NativeEngine.PlayPipeline (this.m_gstreamer, filenamePtr, logoLocationX, logoLocationY, (sbyte*)((void*)presenterNameHandle), textDeltaX, textDeltaY);
                    Marshal.FreeHGlobal (filenameHandle);
                    Marshal.FreeHGlobal (presenterNameHandle);
                }
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
                return result;
            }
        }

        /// <summary>
        /// Boolean form. It passes isPresentationPipeline through and returns false when there is
        /// no instance.
        /// </summary>
        [return: MarshalAs (UnmanagedType.U1)]
        public unsafe bool PlayPipeline ([MarshalAs (UnmanagedType.U1)] bool isPresentationPipeline) {
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                Gstreamer.GStreamerEx* gstreamer = this.m_gstreamer;
                bool result = false;
                if (gstreamer != null) {
                    result = NativeEngine.PlayPipeline (gstreamer, isPresentationPipeline);
                }
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
                return result;
            }
        }

        /// <summary>
        /// Mirrors the file-based PlayPipeline: same argument list, same conversion inside the null
        /// check and same freeing order.
        /// </summary>
        [return: MarshalAs (UnmanagedType.U1)]
        public unsafe bool PausePipeline (string filename, int logoLocationX, int logoLocationY, string presenterNameText, int textDeltaX, int textDeltaY) {
            bool result = false;
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                if (this.m_gstreamer != null) {
                    IntPtr filenameHandle = Marshal.StringToHGlobalAnsi (filename);
                    sbyte* filenamePtr = (sbyte*)((void*)filenameHandle);
                    IntPtr presenterNameHandle = Marshal.StringToHGlobalAnsi (presenterNameText);
                    result = NativeEngine.PausePipeline (this.m_gstreamer, filenamePtr, logoLocationX, logoLocationY, (sbyte*)((void*)presenterNameHandle), textDeltaX, textDeltaY);
                    Marshal.FreeHGlobal (filenameHandle);
                    Marshal.FreeHGlobal (presenterNameHandle);
                }
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
                return result;
            }
        }

        /// <summary>
        /// Behaves like the two-flag overload called with isPausingToRestartEncoder set to false.
        /// </summary>
        [return: MarshalAs (UnmanagedType.U1)]
        public unsafe bool PausePipeline ([MarshalAs (UnmanagedType.U1)] bool isPresentationPipeline) {
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                Gstreamer.GStreamerEx* gstreamer = this.m_gstreamer;
                bool result = false;
                if (gstreamer != null) {
                    result = NativeEngine.PausePipeline (gstreamer, isPresentationPipeline, false);
                }
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
                return result;
            }
        }

        /// <summary>
        /// Passes both flags to the native pause unchanged. Returns false when there is no
        /// instance.
        /// </summary>
        [return: MarshalAs (UnmanagedType.U1)]
        public unsafe bool PausePipeline ([MarshalAs (UnmanagedType.U1)] bool isPresentationPipeline, [MarshalAs (UnmanagedType.U1)] bool isPausingToRestartEncoder) {
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                Gstreamer.GStreamerEx* gstreamer = this.m_gstreamer;
                bool result = false;
                if (gstreamer != null) {
                    result = NativeEngine.PausePipeline (gstreamer, isPresentationPipeline, isPausingToRestartEncoder);
                }
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
                return result;
            }
        }

        /// <summary>
        /// Coordinates go through unchanged. Because this takes the shared mutex like every other
        /// call, frequent pointer updates wait behind any pipeline start or stop in progress.
        /// </summary>
        public unsafe void SetPointerPosition (int x, int y) {
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                Gstreamer.GStreamerEx* gstreamer = this.m_gstreamer;
                if (gstreamer != null) {
                    NativeEngine.SetPointerPosition (gstreamer, x, y);
                }
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
            }
        }

        /// <summary>
        /// The overlay file name is converted only when an instance exists. Width and height are
        /// forwarded as given.
        /// </summary>
        public unsafe void SetPointerOverlay (string filename, int width, int height) {
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                if (this.m_gstreamer != null) {
                    IntPtr filenameHandle = Marshal.StringToHGlobalAnsi (filename);
                    sbyte* filenamePtr = (sbyte*)((void*)filenameHandle);
                    NativeEngine.SetPointerOverlay (this.m_gstreamer, filenamePtr, width, height);
                    Marshal.FreeHGlobal (filenameHandle);
                }
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
            }
        }

        /// <summary>
        /// Three strings are converted, one for each overlay part, and all three are freed after
        /// the native call. The presenter name and the text background are cast inline, as in
        /// PlayPipeline.
        /// </summary>
        public unsafe void SetOSDInfoOverlay (string logoFilename, int logoLocationX, int logoLocationY, string presenterNameText, int textDeltaX, int textDeltaY, string textBackgroundFilename) {
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                if (this.m_gstreamer != null) {
                    IntPtr logoFilenameHandle = Marshal.StringToHGlobalAnsi (logoFilename);
                    sbyte* logoFilenamePtr = (sbyte*)((void*)logoFilenameHandle);
                    IntPtr presenterNameHandle = Marshal.StringToHGlobalAnsi (presenterNameText);
                    IntPtr textBackgroundHandle = Marshal.StringToHGlobalAnsi (textBackgroundFilename);
                    NativeEngine.SetOSDInfoOverlay (this.m_gstreamer, logoFilenamePtr, logoLocationX, logoLocationY, (sbyte*)((void*)presenterNameHandle), textDeltaX, textDeltaY, (sbyte*)((void*)textBackgroundHandle));
                    Marshal.FreeHGlobal (logoFilenameHandle);
                    Marshal.FreeHGlobal (presenterNameHandle);
                    Marshal.FreeHGlobal (textBackgroundHandle);
                }
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
            }
        }

        /// <summary>
        /// seconds is forwarded as given with no range check here, so zero or negative values reach
        /// the native side unchanged.
        /// </summary>
        public unsafe void SetWatchdogTimeout (int seconds) {
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                Gstreamer.GStreamerEx* gstreamer = this.m_gstreamer;
                if (gstreamer != null) {
                    NativeEngine.SetWatchdogTimeout (gstreamer, seconds);
                }
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
            }
        }

        /// <summary>
        /// Runs under the pipeline mutex, so it waits while a pipeline start, stop or release runs
        /// on another thread.
        /// </summary>
        public unsafe void AddDriverUser (string driverNamedPipe, [MarshalAs (UnmanagedType.U1)] bool isKernelDriver) {
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                // The pipe name is allocated only when an instance exists and is freed right after
                // the native call, so the native side must copy it if it keeps the name.
                // isKernelDriver is forwarded as given.
                if (this.m_gstreamer != null) {
                    IntPtr namedPipeHandle = Marshal.StringToHGlobalAnsi (driverNamedPipe);
                    sbyte* namedPipePtr = (sbyte*)((void*)namedPipeHandle);
                    NativeEngine.AddDriverUser (this.m_gstreamer, namedPipePtr, isKernelDriver);
                    Marshal.FreeHGlobal (namedPipeHandle);
                }
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
            }
        }

        /// <summary>
        /// Runs under the pipeline mutex, like AddDriverUser.
        /// </summary>
        public unsafe void RemoveDriverUser (string driverNamedPipe) {
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                // With no instance, nothing is allocated and the call only takes and releases the
                // mutex.
                if (this.m_gstreamer != null) {
                    IntPtr namedPipeHandle = Marshal.StringToHGlobalAnsi (driverNamedPipe);
                    sbyte* namedPipePtr = (sbyte*)((void*)namedPipeHandle);
                    NativeEngine.RemoveDriverUser (this.m_gstreamer, namedPipePtr);
                    Marshal.FreeHGlobal (namedPipeHandle);
                }
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
            }
        }

        /// <summary>
        /// Runs under the pipeline mutex.
        /// </summary>
        public unsafe void SetUndockOverlay (string filename) {
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                // The file name is the only argument. It is converted only when an instance exists
                // and freed after the native call.
                if (this.m_gstreamer != null) {
                    IntPtr filenameHandle = Marshal.StringToHGlobalAnsi (filename);
                    sbyte* filenamePtr = (sbyte*)((void*)filenameHandle);
                    NativeEngine.SetUndockOverlay (this.m_gstreamer, filenamePtr);
                    Marshal.FreeHGlobal (filenameHandle);
                }
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
            }
        }

        /// <summary>
        /// All four integers go through unchanged. Returns false when there is no instance and
        /// otherwise the native result.
        /// </summary>
        [return: MarshalAs (UnmanagedType.U1)]
        public unsafe bool SetAudioCaps (int appsrcIdentifier, int channels, int samplesPerSec, int bitsPerSample) {
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                Gstreamer.GStreamerEx* gstreamer = this.m_gstreamer;
                bool result = false;
                if (gstreamer != null) {
                    result = NativeEngine.SetAudioCaps (gstreamer, appsrcIdentifier, channels, samplesPerSec, bitsPerSample);
                }
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
                return result;
            }
        }

        /// <summary>
        /// buffer is a raw pointer owned by the caller and is neither copied nor pinned here, so it
        /// must stay valid until the call returns. lenght, delay and the format values are
        /// forwarded unchanged, and each push waits while a start, stop or release holds the mutex.
        /// </summary>
        [return: MarshalAs (UnmanagedType.U1)]
        public unsafe bool PushAudioBuffer (byte* buffer, int lenght, int appsrcIdentifier, int delay, int channels, int samplesPerSec, int bitsPerSample) {
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                Gstreamer.GStreamerEx* gstreamer = this.m_gstreamer;
                bool result = false;
                if (gstreamer != null) {
                    result = NativeEngine.PushAudioBuffer (gstreamer, buffer, lenght, appsrcIdentifier, delay, channels, samplesPerSec, bitsPerSample);
                }
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
                return result;
            }
        }

        /// <summary>
        /// Runs under the mutex and does nothing when there is no instance.
        /// </summary>
        public unsafe void ExposeSink () {
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                Gstreamer.GStreamerEx* gstreamer = this.m_gstreamer;
                if (gstreamer != null) {
                    NativeEngine.ExposeSink (gstreamer);
                }
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
            }
        }

        /// <summary>
        /// As with PushAudioBuffer, buffer belongs to the caller and is only borrowed for the call.
        /// bufferSize, both long time values, keyFrame and maxQueuedBytes go through unchanged.
        /// Nothing is returned, so a push made with no instance is dropped without any signal.
        /// </summary>
        public unsafe void PushH264Buffer (byte* buffer, int bufferSize, long hnsBufferTime, long hnsBufferDuration, [MarshalAs (UnmanagedType.U1)] bool keyFrame, int maxQueuedBytes) {
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                Gstreamer.GStreamerEx* gstreamer = this.m_gstreamer;
                if (gstreamer != null) {
                    NativeEngine.PushH264Buffer (gstreamer, buffer, bufferSize, hnsBufferTime, hnsBufferDuration, keyFrame, maxQueuedBytes);
                }
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
            }
        }

        /// <summary>
        /// The volume int goes through with no range check here. With no instance the call only
        /// takes and releases the mutex.
        /// </summary>
        public unsafe void SetSpeakersVolume (int volume) {
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                Gstreamer.GStreamerEx* gstreamer = this.m_gstreamer;
                if (gstreamer != null) {
                    NativeEngine.SetSpeakersVolume (gstreamer, volume);
                }
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
            }
        }

        /// <summary>
        /// Same pattern as SetSpeakersVolume, applied to the microphone call.
        /// </summary>
        public unsafe void SetMicrophoneVolume (int volume) {
            checked {
                this.m_mutexStartStopPipeline.WaitOne ();
                Gstreamer.GStreamerEx* gstreamer = this.m_gstreamer;
                if (gstreamer != null) {
                    NativeEngine.SetMicrophoneVolume (gstreamer, volume);
                }
                this.m_mutexStartStopPipeline.ReleaseMutex ();
                GC.KeepAlive (this);
            }
        }

        /// <summary>
        /// Releases the native instance only when disposing is true; a call with false does nothing
        /// here.
        /// </summary>
        protected virtual void Dispose ([MarshalAs (UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                this.ReleaseNativeInstance ();
            }
        }

        /// <summary>
        /// Runs the disposing path, then calls SuppressFinalize so the garbage collector skips any
        /// finalizer for this object. A second call takes the mutex, finds a null pointer and skips
        /// the native calls.
        /// </summary>
        public void Dispose () {
            this.Dispose (true);
            GC.SuppressFinalize (this);
            GC.KeepAlive (this);
        }
    }
}
