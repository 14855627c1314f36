/*
 * Runs one Lua script through MoonSharp inside the drawing host, and builds the interpreter lazily
 * on the first OnRender frame. Initialize creates the Script, binds every module's functions as
 * Lua globals, attaches the script to a shared VS Code debug server, runs the top-level code and
 * looks up OnLoad, OnClose, OnRender and CopyImageData. Each frame then refreshes a cached
 * CopyImageData flag and calls the Lua OnRender between BeginRender and EndRender. A load failure
 * stops rendering for good, while per-frame errors only appear in the error overlay.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using Rendering;
using MoonSharp.Interpreter;
using MoonSharp.VsCodeDebugger;
using PluginInterface;

namespace PluginDrawing;

public class MoonSharpScript : MoonSharpScriptBase
{
    private DynValue _onLoad;
    private DynValue _onClose;
    private DynValue _onRender;
    private DynValue _copyImageData;
    /// <summary>
    /// Volatile so that writes to these flags are visible to any other thread that reads them.
    /// </summary>
    private volatile bool _copyImageDataValue;
    private volatile bool _init;
    private volatile bool _isClosing;
    private volatile bool _hasErrors;
    private DynValue[] _emptyParams = new DynValue[] { };

    /// <summary>
    /// Passing false keeps the base from creating a Script, so Initialize builds it on the first
    /// frame.
    /// </summary>
    public MoonSharpScript(string name, string script) : base(false)
    {
        Name = name;
        Script = script;
    }

    /// <summary>
    /// Creates the static debug server on first use and attaches the given script to it;
    /// vsCodeServer is passed by ref so that the new server is stored back into the shared field.
    /// </summary>
    static void StartDebugServer(ref MoonSharpVsCodeDebugServer vsCodeServer, Script script)
    {
        var serverStarted = true;
        if (vsCodeServer == null)
        {
            vsCodeServer = new MoonSharpVsCodeDebugServer(41912);
            vsCodeServer.Logger = s =>
            {
                ErrorOverlay.Update(s);
            };

            const int retry = 10;
            // Makes up to 11 attempts, with i running from 0 through 10; a success moves i past
            // retry to leave the loop, and a SocketException other than address-in-use retries at
            // once.
            for (var i = 0; i <= retry;)
            {

                try
                {
                    vsCodeServer.Start();
                    serverStarted = true;
                    i = retry + 1;
                }
                catch (SocketException ex)
                {
                    // When the port is already in use, the loop waits 250 ms before the next
                    // attempt, except after the last one.
                    if (ex.SocketErrorCode == SocketError.AddressAlreadyInUse)
                    {
                        if (i != retry)
                        { Thread.Sleep(250); }
                    }

                    // Set on a failed attempt; a later success sets it back.
                    serverStarted = false;
                    i++;
                }
            }
        }

        // Detaches the script attached by an earlier call, so the newly loaded script takes its
        // place in the debugger.
        if (vsCodeServer.Current != null)
        {
            _server.Detach(_lastDebugScript);
        }

        if (serverStarted)
        {
            //Attach the script to the debugger
            _server.AttachToScript(script, "My script");
            _lastDebugScript = script;
        }
    }

    private void Initialize(IPluginContext ctx)
    {
        if (_init)
        { return; }

        // Set before anything can fail, so a script that throws while loading is not loaded again
        // on later frames.
        _init = true;
        _script = new Script();

        foreach (var module in _modules)
        {
            module.UpdateScript(this);
        }

        StartDebugServer(ref _server, _script);
        foreach (var module in _modules)
        {
            foreach (var function in module.Functions)
            {
                // Each host method becomes a Lua global under its key and is invoked with its
                // module as the target object.
                _script.Globals[function.Key] = DynValue.NewCallback(new MoonSharp.Interpreter.Interop.MethodMemberDescriptor(function.Value, MoonSharp.Interpreter.InteropAccessMode.Default).GetCallbackFunction(_script, module));
            }
        }

        try
        {
            _script.Options.DebugPrint += e =>
            {
                ErrorOverlay.Update(e + Environment.NewLine);
            };

            _script.DoString(Script, null, Name);

            _onLoad = _script.Globals.Get("OnLoad");
            _onClose = _script.Globals.Get("OnClose");
            _onRender = _script.Globals.Get("OnRender");
            _copyImageData = _script.Globals.Get("CopyImageData");

            // Runs OnLoad synchronously on the main form's thread through Control.Invoke; its
            // exceptions reach the catches below.
            ctx.MainForm.Invoke(new System.Windows.Forms.MethodInvoker(() => OnLoad()));
        }
        catch (DynamicExpressionException ex)
        {
            // With _hasErrors set, every later OnRender returns early, so the script stays stopped
            // after a failed load.
            _hasErrors = true;
            ErrorOverlay.Update(ex.DecoratedMessage);
        }
        catch (SyntaxErrorException ex)
        {
            _hasErrors = true;
            ErrorOverlay.Update(ex.DecoratedMessage);
        }
        catch (ScriptRuntimeException ex)
        {
            _hasErrors = true;
            ErrorOverlay.Update(ex.DecoratedMessage);
        }
        catch (Exception ex)
        {
            // A host function's own exception arrives as it is, or wrapped by Invoke.
            _hasErrors = true;
            ErrorOverlay.Update(ex.GetBaseException().Message);
        }
    }

    protected override List<IScriptModule> GetModules()
    {
        return new List<IScriptModule>()
        {
            new LiveViewScriptModule(),
            new GuiScriptModule(),
            new GraphicsScriptModule(),
            new DeviceScriptModule(),
        };
    }

    public override void OnLoad()
    {
        if (!_init)
        { return; }

        if (_script == null)
        { return; }

        if (_onLoad != null && !_onLoad.IsNilOrNan())
        {
            _script.Call(_onLoad, _emptyParams);
        }
        foreach (var module in _modules)
        {
            module.OnLoad();
        }
    }

    public override void OnClose()
    {
        // Set before the guards, so any later OnRender returns before calling the Lua OnRender,
        // even for a script that never loaded.
        _isClosing = true;
        if (!_init)
        { return; }

        if (_script == null)
        { return; }

        if (_onClose != null && !_onClose.IsNilOrNan())
        {
            _script.Call(_onClose, _emptyParams);
        }
        foreach (var module in _modules)
        {
            module.OnClose();
        }
    }

    public override void OnRender(IRenderer r, IPluginContext ctx)
    {
        Initialize(ctx);

        if (_script == null)
        { return; }

        if (_isClosing)
        { return; }

        if (_hasErrors)
        { return; }

        UpdateContext(ctx, r);

        BeginRender();
        // Cleared each frame, so the overlay shows only this frame's messages, including
        // DebugPrint output.
        ErrorOverlay.Reset();
        try
        {
            // Evaluated every frame before drawing so the host sees the script's current choice;
            // its error shows like one of OnRender.
            CopyImageDataInternal();
            if (_onRender != null && !_onRender.IsNilOrNan())
            {
                _script.Call(_onRender, _emptyParams);
            }
        }
        catch (DynamicExpressionException ex)
        {
            ErrorOverlay.Update(ex.DecoratedMessage);
        }
        catch (SyntaxErrorException ex)
        {
            ErrorOverlay.Update(ex.DecoratedMessage);
        }
        catch (ScriptRuntimeException ex)
        {
            ErrorOverlay.Update(ex.DecoratedMessage);
        }
        catch { }

        EndRender();
    }

    private void CopyImageDataInternal()
    {
        if (!_init)
        { _copyImageDataValue = false; }

        if (_script == null)
        { _copyImageDataValue = false; }

        // The cached flag changes only when the Lua function returns a non-nil value: 1 gives
        // true, 0 or -1 gives false, and nil keeps the previous flag.
        if (_copyImageData != null && !_copyImageData.IsNilOrNan())
        {
            var val = _script.Call(_copyImageData, _emptyParams);
            if (val != null && !val.IsNilOrNan())
            {
                _copyImageDataValue = val.Number > 0;
            }
        }
    }

    /// <summary>
    /// Returns the flag cached during the last frame without calling into Lua.
    /// </summary>
    public override bool CopyImageData()
    {
        return _copyImageDataValue;
    }
}
