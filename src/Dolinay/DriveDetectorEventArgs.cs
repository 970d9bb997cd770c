/*
 * Delegate type for handlers that receive a sender and a DriveDetectorEventArgs.
 */
namespace Dolinay
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void DriveDetectorEventHandler(object sender, DriveDetectorEventArgs e);
}
