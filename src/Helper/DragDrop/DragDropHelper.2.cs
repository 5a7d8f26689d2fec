using System.Windows;
using System.Windows.Controls;

namespace Ellemex.Recode.Helper.DragDrop
{
}
