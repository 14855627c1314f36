/*
 * Runs one Lua program in an NLua state and exposes its script modules to it as global functions.
 * The constructor registers SaveState, LoadState and every function each module lists. Compile
 * then executes the script, lets the modules refresh, and reads the Lua-side getGlobals function
 * that GetGlobals and GetFunctions parse. Lifecycle calls such as OnLoad, OnClose, UpdateScript,
 * BeginRender, EndRender and UpdateContext go to the modules in list order. Test runs one load,
 * close and render pass and turns a failure into a single exception.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using Rendering;
using PluginInterface;
using System.Security.Cryptography;
using System.Reflection;
using NLua;
using NLua.Exceptions;
using MoonSharp.Interpreter;

namespace PluginDrawing
{
    internal class BaseScriptApi : NLua.Lua, ILuaProgram
    {
        /// <summary>
        /// Called from the constructor, so an override runs before a subclass's own constructor
        /// body and must not depend on fields that body sets.
        /// </summary>
        protected virtual List<IScriptModule> GetModules()
        {
            return new List<IScriptModule>()
            {
                new BaseLiveViewScriptModule(),
                new BaseGuiScriptModule(),
                new BaseGraphicsScriptModule(),
                new BaseDeviceScriptModule()
            };
        }

        private Random _rand = new Random();

        private List<IScriptModule> _modules = new List<IScriptModule>();

        public string Name { get; set; }

        public void AddValue(string key, int value)
        {
        }

        public BaseScriptApi()
        {
            // Methods are looked up by name on the runtime type, so public SaveState and LoadState
            // methods declared by a subclass are the ones bound.
            RegisterFunction("SaveState", this, this.GetType().GetMethod("SaveState"));
            RegisterFunction("LoadState", this, this.GetType().GetMethod("LoadState"));

            _modules = GetModules();
            foreach (var module in _modules)
            {
                foreach (var func in module.Functions)
                {
                    // Each module method is bound with the module itself as its target, under the
                    // name that the module's Functions map gives it.
                    RegisterFunction(func.Key, module, func.Value);
                }
            }
        }

        public void UpdateScript(ILuaProgram script)
        {
            UpdateScript();
        }

        public virtual void UpdateScript()
        {
            foreach(var m in _modules)
            {
                m.UpdateScript(this);
            }
        }

        public string Compile(string script, string filename)
        {
            this.DoString(script, filename);
            UpdateScript();
            // Read after DoString so that a getGlobals defined by this script is found; if no such
            // global function exists the field becomes null.
            getGlobals = this["getGlobals"] as NLua.LuaFunction;
            return GetFunctions();
        }

        protected void BeginRender()
        {
            foreach(var module in _modules)
            {
                module.BeginRender();
            }
        }
        protected void EndRender()
        {
            foreach (var module in _modules)
            {
                module.EndRender();
            }
        }

        NLua.LuaFunction getGlobals = null;
        public string GetGlobals()
        {
            // getGlobals returns one comma-separated string; entries of one character or fewer and
            // any that mention userdata, function or table are dropped, and the rest are rejoined
            // with commas.
            var globalList = (getGlobals.Call().First() as string).Split(',').Where(str => str.Length > 1 && !str.Contains("userdata") && !str.Contains("function") && !str.Contains("table")).ToList();
            return string.Join(",", globalList);
        }

        public string GetFunctions()
        {
            // Keeps only entries that mention function and cuts each at its first colon, so an
            // entry such as OnRender:function yields OnRender; the names are joined with spaces.
            var functionList = (getGlobals.Call().First() as string).Split(',').Where(str => str.Length > 1 && str.Contains("function")).Select(s => s.Split(':')[0]).ToList();
            return string.Join(" ", functionList);
        }

        public void OnImageReady(FilterLibNet.Buffer buffer)
        {
            // Only the first DeviceScriptModule in the list receives the buffer; if there is none,
            // the buffer goes nowhere.
            var module = _modules.FirstOrDefault(m => (m is DeviceScriptModule));
            if(module != null)
            {
                module.UpdateImageData(buffer);
            }
        }

        protected void UpdateContext(IPluginContext ctx, IRenderer r)
        {
            foreach(var module in _modules)
            {
                module.UpdateContext(ctx, r);
            }
        }



        public void Test(string script, string filename)
        {
            // EndRender sits after the try block, so a failing script still ends the render pass
            // before its error is thrown.
            BeginRender();
            string error = string.Empty;
            
            try
            {
        
                    Compile(script, filename);
                    NLua.LuaFunction onLoad = this["OnLoad"] as NLua.LuaFunction;
                    NLua.LuaFunction onClose = this["OnClose"] as NLua.LuaFunction;
                    NLua.LuaFunction onRender = this["OnRender"] as NLua.LuaFunction;
                    // Each lifecycle function is called only if the script defined it, in the
                    // order load, close, render.
                    if (onLoad != null) onLoad.Call();
                    if (onClose != null) onClose.Call();
                    if (onRender != null) onRender.Call();
                
            }
            catch (LuaScriptException ex)
            {
                var msg = ex.Message;
                Regex luaErrorRx = new Regex(@"\[string \""(?<file>.*)\""]:(?<line>.*): (?<message>.*)");
                Match m = luaErrorRx.Match(msg);
                if (m.Success)
                {
                    error = string.Format("Compile Error: [{0}:{1}] -> {2}", m.Groups["file"], (int.Parse(m.Groups["line"].ToString()) - 12).ToString(), m.Groups["message"]);
                }
                else
                {
                    error = msg;
                }
            }
            catch (Exception ex)
            {
                error = ex.ToString();
            }
            EndRender();
            if (!string.IsNullOrEmpty(error))
            {
                throw new Exception(error);
            }
        }

        public virtual void OnClose()
        {
            foreach(var m in _modules)
            {
                m.OnClose();
            }
        }

        public virtual void OnLoad()
        {
            foreach (var m in _modules)
            {
                m.OnLoad();
            }
        }

        public virtual string Script { get; set; }

        public virtual void OnRender(IRenderer r, IPluginContext ctx)
        {
        }

        public virtual bool CopyImageData() => false;
    }
}
