/*
 * Implements ILuaService on MoonSharp: it creates a test or a normal script program, and it wraps
 * MoonSharp delegates and closures so that Call returns the result in a one-element array.
 */
using PluginInterface;
using System.Windows.Forms;

namespace PluginDrawing
{
    public class MoonSharpService : ILuaService
    {
        public ILuaProgram CreateProgram(string name, string script, bool test)
        {
            // A test program is built from the flag alone; name and script are not passed to it.
            if (test)
            {
                return new MoonSharpScriptBase(true);
            }
            else
            {
                return new MoonSharpScript(name, script);
            }
        }

        public ILuaFunction CreateFunction(object func)
        {
            // Throws InvalidCastException when func is not a ScriptFunctionDelegate.
            return new MoonSharpFunction((MoonSharp.Interpreter.ScriptFunctionDelegate)func);
        }

        public ILuaClosure CreateClosure(object func)
        {
            return new MoonSharpClosure((MoonSharp.Interpreter.Closure)func);
        }
    }

    public class MoonSharpFunction : ILuaFunction
    {
        MoonSharp.Interpreter.ScriptFunctionDelegate _func; 
        /// <summary>
        /// The same array is returned from every Call, so a result kept from one call is
        /// overwritten by the next.
        /// </summary>
        object[] _returnArray = new object[1];

        public MoonSharpFunction(MoonSharp.Interpreter.ScriptFunctionDelegate f)
        {
            _func = f;
        }
        public object[] Call(params object[] args)
        {
            _returnArray[0] = _func.Invoke(args);
            return _returnArray;
        }
    }
    public class MoonSharpClosure: ILuaClosure
    {
        MoonSharp.Interpreter.Closure _func;
        object[] _returnArray = new object[1];

        public MoonSharpClosure(MoonSharp.Interpreter.Closure f)
        {
            _func = f;
        }
        public object[] Call(params object[] args)
        {
            // MoonSharp converts the CLR arguments to Lua values, and the single DynValue it
            // returns is stored in slot 0.
            _returnArray[0] = _func.Call(args);
            return _returnArray;
        }
    }

}
