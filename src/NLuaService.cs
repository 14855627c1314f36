/*
 * Creates Lua programs and wraps NLua functions behind the plugin's Lua interfaces. A test request
 * yields a new BaseScriptApi built without the name or script; otherwise a LuaProgram is built
 * from both.
 */
using MoonSharp.Interpreter.Interop;

namespace PluginDrawing
{
    public class NLuaService : ILuaService
    {
        public ILuaProgram CreateProgram(string name, string script, bool test)
        {
            if (test) return new BaseScriptApi();
            return new LuaProgram(name, script);
        }

        public ILuaFunction CreateFunction(object func)
        {
            // An object that is not an NLua.LuaFunction throws on the cast; null passes through,
            // and Call on the wrapper then returns null.
            return new NLuaFunction((NLua.LuaFunction)func);
        }

        public ILuaClosure CreateClosure(object func)
        {
            return new NLuaClosure((NLua.LuaFunction)func);
        }
    }

    public class NLuaFunction : ILuaFunction
    {
        private NLua.LuaFunction _func = null;

        public NLuaFunction(NLua.LuaFunction f)
        {
            _func = f;
        }

        public object[] Call(params object[] args)
        {
            return _func?.Call(args);
        }
    }

    public class NLuaClosure : NLuaFunction, ILuaClosure
    {
        public NLuaClosure(NLua.LuaFunction f) : base(f)
        {

        }
    }
}
