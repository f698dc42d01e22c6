// Stand-in for the Java video transcoder library that 001 binds (com.talratix.androidtranscoder.MediaTranscoder): there is
// no Java VM and no codec here, so the JNI layer answers the calls the app makes plainly. getInstance gives one instance;
// transcodeVideo copies the input file to the output path on a worker thread, then tells the listener its progress (all
// done) and that it completed (or that it was cancelled or failed), as the library reports to its listener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Android.Runtime;

namespace Java.Interop
{
    static class Transcoder
    {
        const string Class = "com/talratix/androidtranscoder/MediaTranscoder.";
        static Java.Lang.Object _instance;

        internal static Dictionary<string, JniPeerMembers.Answer> Answers => new()
        {
            [Class + "getInstance.()Lcom/talratix/androidtranscoder/MediaTranscoder;"] = (members, self, args) =>
                _instance ??= (Java.Lang.Object)Activator.CreateInstance(members.ManagedPeerType, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
                    null, new object[] { JNIEnv.NewHandle(), JniHandleOwnership.DoNotTransfer }, null),
            [Class + "transcodeVideo.(Ljava/io/FileDescriptor;Ljava/lang/String;Lcom/talratix/androidtranscoder/MediaTranscoder$Listener;)Ljava/util/concurrent/Future;"] = (members, self, args) =>
            {
                var input = (JNIEnv.Peer((IntPtr)args[0]) as Java.IO.FileDescriptor)?.Path;
                var output = JNIEnv.GetString((IntPtr)args[1], JniHandleOwnership.DoNotTransfer);
                var listener = JNIEnv.Peer((IntPtr)args[2]);
                var future = new Future();
                Task.Run(() =>
                {
                    try { File.Copy(input, output, true); }
                    catch (Exception e) { JNIEnv.CallJavaMethod(listener, "onTranscodeFailed", new Java.Lang.Exception(e.Message)); return; }
                    if (future.IsCancelled) { JNIEnv.CallJavaMethod(listener, "onTranscodeCanceled"); return; }
                    JNIEnv.CallJavaMethod(listener, "onTranscodeProgress", 1.0);
                    future.IsDone = true;
                    JNIEnv.CallJavaMethod(listener, "onTranscodeCompleted");
                });
                return future;
            },
        };

        sealed class Future : Java.Lang.Object, Java.Util.Concurrent.IFuture
        {
            public bool Cancel(bool mayInterruptIfRunning) { if (IsDone) return false; IsCancelled = true; return true; }
            public bool IsDone { get; set; }
            public bool IsCancelled { get; private set; }
        }
    }
}
