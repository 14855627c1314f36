/*
 * Creates named programs from script text and wraps raw function objects as callable functions or
 * closures.
 */
namespace PluginDrawing
{
    public interface ILuaService
    {
        ILuaProgram CreateProgram(string name, string script, bool test);
        ILuaFunction CreateFunction(object func);
        ILuaClosure CreateClosure(object func);
    }
}
