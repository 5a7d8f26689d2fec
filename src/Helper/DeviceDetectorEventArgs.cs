/*
 * Declares the handler signature for events that pass DeviceDetectorEventArgs.
 */
namespace Ellemex.Recode.Helper
{
    public delegate void DeviceDetectorEventHandler(object sender, DeviceDetectorEventArgs e);
}
