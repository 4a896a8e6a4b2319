/*
 * Wraps one worker thread so a UI thread can start it and wait on it while window messages keep
 * being handled. CreateThread must run before StartThread, which sets the running flag.
 * Wait4Thread then spins on isThreadRunning, calling Application.DoEvents, until the thread's
 * state shows it unstarted, stopped or aborted.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace UsbStickguard_Update.Net
{
    class fenroroThreadRunner
    {
        private Thread _newWebClientThread;
        private bool _isThreadRunning;
        public bool isThreadRunning
        {
            get
            {
                if (_newWebClientThread == null) return false;
                // A thread not yet started or already finished counts as not running whatever the
                // flag says, so Wait4Thread returns at once.
                if ((_newWebClientThread.ThreadState & (ThreadState.Unstarted | ThreadState.Stopped | ThreadState.Aborted)) != 0) return false;
                if (_newWebClientThread.ThreadState==ThreadState.Running) return true;
                // Other states, such as WaitSleepJoin while the worker blocks, fall back to the
                // flag set by StartThread.
                return _isThreadRunning;
            }
            set { _isThreadRunning = value; }
        }
        public void CreateThread(ThreadStart start)
        {
           
            _newWebClientThread = new Thread(start);
            
            _newWebClientThread.Name = "fenroroThreadRunner";
            _isThreadRunning  = false;
            
        }
        public void Wait4Thread()
        {
            while(isThreadRunning)
            {
                Application.DoEvents();
            }
        }
        public void Abort()
        {
            if (_newWebClientThread != null)
                _newWebClientThread.Abort();
        }
        public void StartThread()
        {
            _newWebClientThread.Start();
            _isThreadRunning = true;
        }
    }
}
