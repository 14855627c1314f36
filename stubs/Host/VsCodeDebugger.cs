// Stand-in of MoonSharp's VS Code debug server (MoonSharp.VsCodeDebugger), which no registry here
// serves: it takes the port and keeps track of the attached script, but speaks no debug protocol.
using System;
using System.Net;
using System.Net.Sockets;
using MoonSharp.Interpreter;

namespace MoonSharp.VsCodeDebugger
{
    public class MoonSharpVsCodeDebugServer
    {
        private readonly int _port;
        private TcpListener _listener;

        public MoonSharpVsCodeDebugServer(int port)
        {
            _port = port;
        }

        public Action<string> Logger { get; set; }

        /// <summary>
        /// The script attached last, or null.
        /// </summary>
        public Script Current { get; private set; }

        /// <summary>
        /// Listens on 127.0.0.1 at the port; throws SocketException when the port is taken.
        /// </summary>
        public MoonSharpVsCodeDebugServer Start()
        {
            var listener = new TcpListener(IPAddress.Loopback, _port);
            listener.Start();
            _listener = listener;
            return this;
        }

        public void AttachToScript(Script script, string name)
        {
            Current = script;
        }

        public void Detach(Script script)
        {
            if (Current == script) Current = null;
        }
    }
}
