/*
 * Tracks which project a remote server is serving and sends text commands through a port to start
 * and end serving. Start stops any other tracked project first and retries the serve command. On
 * an already-running reply, it forces a stop and sends the serve command again. Stop clears the
 * tracked name before sending the end command. A reply counts as success only when it begins with
 * ok;, and only a project whose serve succeeded is remembered.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Paratext.Data.Networking;
using PtxUtils;

namespace SharedNonPortable.Repository
{
    public class ProjectServe
    {
        readonly IPortEncapsulator _port;
        readonly string _serverAddress;

        /// <summary>
        /// Null when this instance serves nothing; set only after an ok; reply to serve.
        /// </summary>
        string _servingProject;

        public ProjectServe(IPortEncapsulator port, string serverAddress)
        {
            _port = port;
            _serverAddress = serverAddress;
        }

        public bool Start(string projectName)
        {
            Trace.TraceInformation("ProjectServe::Start");
            if (_servingProject == projectName)
            {
                Trace.TraceInformation("ProjectServe::Start - already started");
                return true; // Already started.
            }

            if (_servingProject != null)
            {
                Trace.TraceInformation("ProjectServe::Start - Stopping existing one");
                Stop(); // Release existing project before serving new one.
            }

            string result = ErrorUtils.RetryFunction("slow device can fail to respond",
                () => _port.Ask("serve " + projectName+";", _serverAddress), 30);
            if (result == null)
            {
                return false;
            }

            // The server can be serving even though _servingProject was null or named another
            // project. A forced Stop ends that serve regardless of tracked state before the serve
            // is sent again.
            if (result.StartsWith("error: serve already running;"))
            {
                Trace.TraceInformation("ProjectServe::Start - Unexpected already running - Stop + restart");
                if(!Stop(true))
                    return false;
                result = ErrorUtils.RetryFunction("slow device can fail to respond",
                    () => _port.Ask("serve " + projectName+";", _serverAddress), 30);
            }

            if (result == null || !result.StartsWith("ok;"))
            {
                return false;
            }

            _servingProject = projectName;

            Thread.Sleep(300);
            Trace.TraceInformation("ProjectServe::Start - Success");
            return true;
        }

        public bool Stop(bool force = false)
        {
            Trace.TraceInformation("ProjectServe::Stop");
            if (_servingProject == null && !force)
            {
                Trace.TraceInformation("ProjectServe::Stop already stopped");
                return true; // Already stopped.
            }

            // Cleared before sending, so even a failed endserve leaves this instance treating
            // itself as stopped.
            _servingProject = null;

            string endserveResult = ErrorUtils.RetryFunction("slow device can fail to respond",
                () => _port.Ask("endserve;", _serverAddress), 45, 1);
            Trace.TraceInformation("ProjectServe::Stop stopped!");
            return endserveResult != null && endserveResult.StartsWith("ok;");
        }
    }
}
