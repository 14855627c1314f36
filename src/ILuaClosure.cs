/*
 * Callable Lua closure that takes any arguments and returns its results as an array.
 */
namespace PluginDrawing
{
    public interface ILuaClosure
    {
        object[] Call(params object[] args);
    }
}
