/*
 * Supplies the MoonSharp plumbing shared by Lua programs. It provides an optional interpreter,
 * built in the constructor with every module's functions bound as globals, plus a static debug
 * server and last-debugged script shared by all instances. Image buffers are forwarded to the
 * device module. Test loads a script in a fresh interpreter and calls its three entry points once
 * to surface errors.
 */
using MoonSharp.Interpreter;
using MoonSharp.VsCodeDebugger;
using PluginInterface;
using Rendering;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PluginDrawing;

public class MoonSharpScriptBase : LuaBaseProgram
{
    protected static MoonSharpVsCodeDebugServer _server;

    protected Script _script;
    protected static Script _lastDebugScript;
    /// <summary>
    /// Requires _script to exist; when preCreate is false it stays null until a subclass creates
    /// one.
    /// </summary>
    public override void AddValue(string key, int value)
    {
        _script.Globals[key] = DynValue.NewNumber(value);
    }

    protected Dictionary<string, DynValue> _luaFunctions = new Dictionary<string, DynValue>();

    public MoonSharpScriptBase(bool preCreate = true)
    {
        if (preCreate)
        {
            _script = new Script();

            foreach (var module in _modules)
            {
                foreach (var function in module.Functions)
                {
                    _script.Globals[function.Key] = DynValue.NewCallback(new MoonSharp.Interpreter.Interop.MethodMemberDescriptor(function.Value, MoonSharp.Interpreter.InteropAccessMode.Default).GetCallbackFunction(_script, module));
                }
            }
        }
    }

    public override void OnLoad()
    {
    }

    public override void OnClose()
    {
    }

    public override void OnRender(IRenderer r, IPluginContext ctx)
    {
    }

    public override bool CopyImageData()
    {
        return false;
    }

    /// <summary>
    /// Only the first DeviceScriptModule in _modules receives the buffer; when there is none, the
    /// buffer is dropped.
    /// </summary>
    public override void OnImageReady(FilterLibNet.Buffer buffer)
    {
        var device = _modules.FirstOrDefault(m => m is DeviceScriptModule);
        if (device != null)
        {
            device.UpdateImageData(buffer);
        }
    }
    public override void Test(string script, string filename)
    {
        BeginRender();
        string error = string.Empty;
        try
        {
            // Replaces this instance's interpreter, so a test discards whatever script ran before.
            _script = new Script();

            UpdateScript(this);

            foreach (var module in _modules)
            {
                foreach (var function in module.Functions)
                {
                    _script.Globals[function.Key] = DynValue.NewCallback(new MoonSharp.Interpreter.Interop.MethodMemberDescriptor(function.Value, MoonSharp.Interpreter.InteropAccessMode.Default).GetCallbackFunction(_script, module));
                }
            }

            // Runs after the host functions are registered, so top-level code can call them.
            _script.DoString(script, null, filename);

            var onLoad = _script.Globals.Get("OnLoad");
            var onClose = _script.Globals.Get("OnClose");
            var onRender = _script.Globals.Get("OnRender");

            // Calls OnLoad, OnClose and OnRender once each, in that order and without arguments,
            // skipping any that is missing or nil.
            if (onLoad != null && !onLoad.IsNilOrNan())
            {
                _script.Call(onLoad);
            }
            if (onClose != null && !onClose.IsNilOrNan())
            {
                _script.Call(onClose);
            }
            if (onRender != null && !onRender.IsNilOrNan())
            {
                _script.Call(onRender);
            }
        }
        catch (DynamicExpressionException ex)
        {
            error = ex.DecoratedMessage;
        }
        catch (SyntaxErrorException ex)
        {
            error = ex.DecoratedMessage;
        }
        catch (ScriptRuntimeException ex)
        {
            error = ex.DecoratedMessage;
        }
        catch (Exception ex)
        {
            error = ex.ToString();
        }
        // EndRender runs before the rethrow so it always pairs with BeginRender. Each caught error
        // becomes a plain Exception that carries only the decorated message, or the full ToString
        // for non-script exceptions.
        EndRender();

        if (!string.IsNullOrEmpty(error))
        {
            throw new Exception(error);
        }
    }
}
