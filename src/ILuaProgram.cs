/*
 * Defines the script program contract and a factory that sends every creation request through one
 * static ILuaService, here MoonSharpService. LuaBaseProgram builds its module list once in its
 * constructor. It passes UpdateContext, BeginRender, EndRender and UpdateScript on to each module
 * in list order, and subclasses supply loading, rendering, image handling and testing.
 */
using MoonSharp.Interpreter;
using Rendering;
using FilterLibNet;
using PluginInterface;
using System;
using System.Collections.Generic;

namespace PluginDrawing
{   
    public interface ILuaProgram : IDisposable
    {
        string Name { get; set; }
        string Script { get; set; }
        void OnLoad();
        void OnClose();
        void OnRender(IRenderer r, IPluginContext ctx);
        bool CopyImageData();
        void OnImageReady(FilterLibNet.Buffer buffer);
        void Test(string script, string filename);
        void UpdateScript(ILuaProgram script);
        void AddValue(string key, int value);
    }
    public static class LuaFactory
    {
        /// <summary>
        /// One service instance is shared by all callers of LuaFactory.
        /// </summary>
        private static ILuaService _service = new MoonSharpService();
        

        public static ILuaProgram CreateProgram(string name, string script, bool test)
        {
            return _service.CreateProgram(name, script, test);
        }
        /// <summary>
        /// The object must be of the kind the service expects; MoonSharpService casts it, so any
        /// other type throws InvalidCastException.
        /// </summary>
        public static ILuaFunction CreateFunction(object func)
        {
            return _service.CreateFunction(func);
        }

        public static ILuaClosure CreateClosure(object func)
        {
            return _service.CreateClosure(func);
        }
    }
   
    public abstract class LuaBaseProgram : ILuaProgram, IDisposable
    {
        public List<IScriptModule> _modules { get; private set; }

        public string Name { get; set; }

        public string Script { get; set; }

        public abstract void AddValue(string key, int value);

        public LuaBaseProgram() 
        {
            // GetModules is virtual and called here, so an override runs before a derived
            // constructor's body has set that class's fields.
            _modules = GetModules();
        }

        /// <summary>
        /// Does nothing by default; subclasses override it to release their own resources.
        /// </summary>
        public virtual void Dispose()
        {

        }

        protected virtual List<IScriptModule> GetModules()
        {
            // Four modules are created per program, and this order is the order in which every
            // fan-out method calls them.
            return new List<IScriptModule>() { new BaseLiveViewScriptModule(), new BaseGuiScriptModule(), new BaseGraphicsScriptModule(), new BaseDeviceScriptModule() };
        }

        public abstract void OnLoad();
        public abstract void OnClose();
        public abstract void OnRender(IRenderer r, IPluginContext ctx);
  
        protected void UpdateContext(IPluginContext ctx, IRenderer r)
        {
            foreach (var m in _modules)
            {
                m.UpdateContext(ctx, r);
            }
        }

        protected void BeginRender()
        {
            foreach (var m in _modules)
            {
                m.BeginRender();
            }
        }
        protected void EndRender()
        {
            foreach (var m in _modules)
            {
                m.EndRender();
            }
        }

        
        public abstract bool CopyImageData();
        public abstract void OnImageReady(FilterLibNet.Buffer buffer);
        public abstract void Test(string script, string filename);

        /// <summary>
        /// Each module is handed this program in list order; an override that does not call the
        /// base skips the modules.
        /// </summary>
        public virtual void UpdateScript(ILuaProgram script)
        {
            foreach(var item in _modules)
            {
                item.UpdateScript(this);
            }
        }
    }
}
