/*
 * Callable Lua function that takes any arguments and returns its results as an array.
 */
namespace PluginDrawing
{
    public interface ILuaFunction
    {
        object[] Call(params object[] args);
    }
}
