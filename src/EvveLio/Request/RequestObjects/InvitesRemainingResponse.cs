/*
 * Response holding the int count invites_left.
 */
namespace EvveLio.Request.RequestObjects
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class InvitesRemainingResponse
    {
        public int invites_left { get; set; }
    }
}
