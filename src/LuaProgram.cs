/*
 * Compiles a named Lua script and forwards the host's load, close, render and image-copy calls to
 * the script's optional global functions of the same names. Construction compiles the script,
 * looks up those functions and runs OnLoad. Each frame, OnRender refreshes the context, then runs
 * the script's OnRender between BeginRender and EndRender. The _closing and _hasError flags stop
 * all later rendering.
 */
using System;
using System.Collections.Generic;
using NLua;
using PluginDrawing;
using PluginInterface;

namespace PluginDrawing
{
    class LuaProgram : BaseScriptApi, ILuaProgram
    {
        /// <summary>
        /// Set by OnClose so that later OnRender calls return before touching the context.
        /// </summary>
        private volatile bool _closing = false;
        private LuaFunction onLoad;
        private LuaFunction onClose;
        private LuaFunction onRender;
        private LuaFunction copyImageData;

        public LuaProgram(string name, string script)
        {
            Name = name;
            Script = script;
            try
            {
                Compile(Script, Name);

                // Every handler is optional: "as LuaFunction" leaves the field null when the
                // lookup yields anything else, and each caller checks for null.
                onLoad = this["OnLoad"] as LuaFunction;
                onClose = this["OnClose"] as LuaFunction;
                onRender = this["OnRender"] as LuaFunction;
                copyImageData = this["CopyImageData"] as LuaFunction;

                // OnLoad runs inside the try, so a script whose OnLoad throws is flagged just like
                // one that fails to compile.
                OnLoad();
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
                // Only this path sets the flag, which makes every later OnRender return at once.
                _hasError = true;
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
            base.OnLoad();
            if(onLoad != null)
            {
                onLoad.Call();
            }
        }

        public override void OnClose()
        {
            base.OnClose();
            _closing = true;
            if (onClose != null)
            {
                onClose.Call();
            }
        }

        public override bool CopyImageData()
        {
            if(copyImageData != null)
            {
                var res = copyImageData.Call();
                // An absent function or an empty result gives false; otherwise the first Lua
                // return value is cast to bool.
                if(res != null && res.Length > 0)
                {
                    return (bool)res[0];
                }
            }
            return false;
        }

        private volatile bool _initialized = false;
        private volatile bool _hasError = false;

        public override void OnRender(Rendering.IRenderer r, IPluginContext ctx)
        {
            if (_closing || _hasError)
            {
                return;
            }
            UpdateContext(ctx, r);
            BeginRender();

            if (!_initialized)
            {
                _initialized = true;
            }

            if (this.onRender != null)
            {
                // The catch keeps a throwing script callback from skipping EndRender; it does not
                // set _hasError, so the callback is tried again next frame.
                try
                {
                    this.onRender.Call();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
            EndRender();
        }
    }
}
