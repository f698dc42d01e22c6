/*
 * Lists the user's login sessions newest first and lets the user end one; a session is removed
 * from the list only after the cloud confirms.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using Talratix.Cloud;
using Talratix.Model;

namespace Talratix.ViewModel
{
    internal class LoginSessionsViewModel : ConnectedViewModel
    {
        private List<Session> sessions;
        public List<Session> Sessions { get => sessions; set { sessions = value; OnPropertyChanged("Sessions"); } }

        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            var result = await DataBroker.FindSessionsAsync(DefaultErrorHandler, cancellationToken);
            if (result.Succeeded)
            {
                result.Data.Reverse(); // server gives in chronological ascending order, but we want our
                                       // newly-added sessions at top, so let's put this thing in descending order.
                Sessions = result.Data;
            }

            return result.Succeeded;
        }

        public bool IsCurrentSession(Session session)
        {
            // Marks the session this app is using, matched by id.
            return session.Id == AppContext.CurrentSessionId;
        }

        public async Task<bool> LogoutSessionAsync(Session session, CancellationToken ctoken)
        {
            var result = await DataBroker.InvalidateSessionAsync(session.Id, DefaultErrorHandler, ctoken);
            if (result.Succeeded)
            {
                // Removing from the list raises no notification. Setting Sessions to null and back
                // forces bindings to reread the same list.
                Sessions.Remove(session);
                var temp = sessions;
                Sessions = null;
                Sessions = temp;
            }
            // On failure the list is left unchanged.
            return result.Succeeded;
        }
    }
}
