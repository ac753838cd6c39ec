/*
 * Drives GStreamerNET through real GStreamer pipelines whose filesink output lands in a temporary
 * folder, so a file's presence and length show whether a pipeline was built, paused or played, and
 * how far it got. Each test instance makes its own folder and deletes it, with everything in it,
 * when disposed. The tests cover which descriptions are accepted, the pause, play, launch and stop
 * calls, a named volume element, calls on a disposed engine, and a driver call blocked by the
 * pipeline mutex.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using GstreamerNET;
using Xunit;

namespace Tests
{
    public class GStreamerNETTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public GStreamerNETTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static GStreamerNET NewEngine()
        {
            return new GStreamerNET("", false, "", "", "", "", "", "");
        }

        private string FileSink(string name)
        {
            return "filesink location=" + Path.Combine(folder, name);
        }

        private long Length(string name)
        {
            var file = new FileInfo(Path.Combine(folder, name));
            // A length of -1 means no file. Filesink opens its file only on leaving the NULL
            // state, so -1 tells a pipeline that was never started from a paused one, which shows
            // 0.
            return file.Exists ? file.Length : -1;
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Polls up to 500 times at 10 ms each, about 5 s, then checks once more so a condition
            // met during the last sleep still counts.
            for (int i = 0; i < 500 && !condition(); i++) Thread.Sleep(10);
            return condition();
        }

        [Fact]
        public void DescriptionsThatParseAndReachPausedAreAcceptedOthersAreNot()
        {
            using (var engine = NewEngine())
            {
                Assert.True(engine.TestPipeline("fakesrc num-buffers=1 ! fakesink"));
                Assert.False(engine.TestPipeline("fakesrc ! nosuchelement ! fakesink"));
                Assert.False(engine.TestPipeline("filesrc location=" + Path.Combine(folder, "missing") + " ! fakesink"));
                Assert.True(engine.SetupPipeline("fakesrc ! fakesink"));
                Assert.False(engine.SetupPipeline("fakesrc ! nosuchelement ! fakesink"));
            }
        }

        [Fact]
        public void PausePlayLaunchAndStopRunThePipeline()
        {
            using (var engine = NewEngine())
            {
                Assert.True(engine.SetupPipeline("audiotestsrc num-buffers=20 ! " + FileSink("played")));
                Assert.True(engine.PausePipeline(false));
                Thread.Sleep(200);
                Assert.Equal(0, Length("played"));
                Assert.True(engine.PlayPipeline(false));
                // 20 buffers of 1024 samples at 2 bytes each make 40960 bytes.
                Assert.True(WaitFor(() => Length("played") == 20 * 1024 * 2));
                engine.StopPipeline();

                Assert.True(engine.SetupPipeline("audiotestsrc num-buffers=20 ! " + FileSink("launched")));
                Assert.Equal(-1, Length("launched"));
                engine.LaunchPipeline();
                Assert.True(WaitFor(() => Length("launched") == 20 * 1024 * 2));
                engine.StopPipeline();
            }
        }

        [Fact]
        public void SpeakersVolumeZeroSilencesTheNamedElement()
        {
            using (var engine = NewEngine())
            {
                // The S16LE caps keep the samples as integers, so a volume of 0 leaves every byte
                // zero.
                Assert.True(engine.SetupPipeline("audiotestsrc num-buffers=5 ! volume name=speakers ! audio/x-raw,format=S16LE ! " + FileSink("silent")));
                engine.SetSpeakersVolume(0);
                engine.LaunchPipeline();
                Assert.True(WaitFor(() => Length("silent") == 5 * 1024 * 2));
                engine.StopPipeline();
                Assert.True(File.ReadAllBytes(Path.Combine(folder, "silent")).All(b => b == 0));
            }
        }

        [Fact]
        public void ADisposedEngineReturnsFalseAndRunsNothing()
        {
            var engine = NewEngine();
            engine.Dispose();
            Assert.False(engine.TestPipeline("fakesrc num-buffers=1 ! fakesink"));
            Assert.False(engine.SetupPipeline("audiotestsrc num-buffers=1 ! " + FileSink("never")));
            engine.LaunchPipeline();
            Assert.False(engine.PlayPipeline(false));
            Thread.Sleep(200);
            Assert.Equal(-1, Length("never"));
            engine.Dispose();
        }

        [Fact]
        public void ADriverCallWaitsForAReleaseRunningOnAnotherThread()
        {
            var engine = NewEngine();
            Assert.True(engine.SetupPipeline("fakesrc ! fakesink"));
            // Held here as Dispose holds it while it frees the native object.
            engine.m_mutexStartStopPipeline.WaitOne();
            var call = new Thread(() => engine.AddDriverUser("driver", false));
            call.Start();
            // Still running after 300 ms shows that the call is waiting on the held mutex.
            Assert.False(call.Join(300));
            // Dispose runs on the thread that already holds the mutex, which it can take again
            // without blocking.
            engine.Dispose();
            engine.m_mutexStartStopPipeline.ReleaseMutex();
            Assert.True(call.Join(5000));
        }
    }
}
