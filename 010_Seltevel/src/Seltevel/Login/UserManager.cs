using MINEZA;
using System;
using System.Threading.Tasks;

namespace Seltevel
{
    /// <summary>
    /// The signed-in account (MasterUser) and the user playing now (ActiveUser). Changing the active user raises
    /// onChangedActiveUser, on which the stage joins or leaves that user's room.
    /// </summary>
    public class UserManager : SingletonBehaviour<UserManager>, ISingletonFindOpt
    {
        const string TAG = nameof(UserManager);

        AppUser activeUser;

        public AppUser MasterUser { get; private set; }

        /// <summary>sender, the user before, the user after.</summary>
        public event Action<UserManager, AppUser, AppUser> onChangedActiveUser;

        public AppUser ActiveUser
        {
            get => activeUser;
            set
            {
                // Setting the same user again raises no event.
                if (activeUser == value) return;
                var before = activeUser;
                activeUser = value;
                onChangedActiveUser?.Invoke(this, before, value);
            }
        }

        /// <summary>
        /// Reads the signed-in account again from the default app (asking the server when forced). An account that
        /// has its avatar becomes the active user when none is; signing out clears both.
        /// </summary>
        public async Task UpdateUsers(bool force = false)
        {
            var app = RApp.DefaultInstance;
            // Asks the server only when signed in and either forced or with no active user yet.
            // Otherwise the account is taken as last read.
            if (app != null && app.IsAuthenticated && (force || ActiveUser == null)) await app.User.UpdateAsync(true);
            TakeSignedInUser();
        }

        /// <summary>
        /// Takes the signed-in account as the default app has read it last (a sign-in reads it): the master user, and the
        /// active user when none is and its avatar is made; signed out, neither.
        /// </summary>
        public void TakeSignedInUser()
        {
            var app = RApp.DefaultInstance;
            if (app == null || !app.IsAuthenticated)
            {
                MasterUser = null;
                ActiveUser = null;
                return;
            }
            // A new AppUser is made only when the app or account id differs, so the same
            // MasterUser instance is kept across refreshes of one account.
            if (MasterUser == null || MasterUser.MinezaApp != app || MasterUser.Id != app.User.CurrentUser.Id)
                MasterUser = new AppUser(app, app.User.CurrentUser);
            SLog.Debug(TAG, $"UpdateUsers master {MasterUser.Id}");
            // An active user that is already set is left as it is here.
            if (ActiveUser == null && app.User.CurrentUser.PhotoUrl.IsExists())
                ActiveUser = MasterUser;
        }

        /// <summary>
        /// Whether the user's avatar is made: its picture is on the account (the avatar maker uploads it last, then asks
        /// this). The user found with it becomes the active user: the signed-in account, or a sub-account on its own app.
        /// </summary>
        public async Task<bool> HasAvatarAsync(RApp app, string userId)
        {
            // The account is read again first, so a picture uploaded just before this call is
            // seen.
            if (userId == app.User.CurrentUser.Id)
            {
                await app.User.UpdateAsync(true);
                if (!app.User.CurrentUser.PhotoUrl.IsExists()) return false;
                // Reuses MasterUser for the same id, so ActiveUser and MasterUser are then the
                // same instance.
                ActiveUser = MasterUser != null && MasterUser.Id == userId ? MasterUser : new AppUser(app, app.User.CurrentUser);
                return true;
            }
            // Other ids are signed in on a clone of the app, which is disposed on leaving the
            // block. The AppUser made from it is given no app.
            using (var sub = app.ToClone(userId))
            {
                await sub.InitAsync();
                var user = await sub.Relation.SignIn(userId);
                // A failed sign-in or a missing picture returns false and leaves ActiveUser
                // unchanged.
                if (!user || !user.Result.PhotoUrl.IsExists()) return false;
                var subUser = new AppUser(null, user.Result);
                await subUser.InitAsync();
                ActiveUser = subUser;
                return true;
            }
        }
    }
}
