// Stand-in for the maker's window shadow library (Olymp.ShadowWindow); not the real library.
using System.Windows;

namespace Olymp.ShadowWindow
{
    /// <summary>
    /// The drop shadow around a borderless window. Drawing it is a renderer's job; this stand-in draws nothing.
    /// </summary>
    public class ShadowWindow
    {
        public void Show(Window owner)
        {
        }

        public void Close()
        {
        }
    }
}
