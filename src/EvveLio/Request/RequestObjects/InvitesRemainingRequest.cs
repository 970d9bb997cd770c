/*
 * Request to the "user/invitationsleft" endpoint carrying a user id, typed to an
 * InvitesRemainingResponse.
 */
namespace EvveLio.Request.RequestObjects
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class InvitesRemainingRequest : RequestParams<InvitesRemainingResponse>
    {
        public long user_id { get; set; }

        /// <summary>
        /// No parameterless constructor is declared, so callers must supply the user id.
        /// </summary>
        public InvitesRemainingRequest(long userId)
        {
            user_id = userId;
        }

        #region Overrides

        // target API url
        internal override string endPoint
        {
            get { return "user/invitationsleft"; }
        }

        #endregion
    }
}
