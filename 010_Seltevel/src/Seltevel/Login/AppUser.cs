/*
 * Holds a MINEZA app and user pair and exposes the user's profile fields through MinezaUser. When
 * no user was given, MinezaUser falls back to the app's current user. InitAsync builds the app
 * only when none is held. It clones the master user's app for this Id, initializes it, signs in
 * with the Id and then updates all data, in that order.
 */
using MINEZA;
using System;
using System.Threading.Tasks;

namespace Seltevel
{
    public class AppUser
    {
        const string TAG = nameof(AppUser);

        RApp m_MinezaApp;
        RUser m_User;
        public AppUser(RApp app, RUser user)
        {
            m_MinezaApp = app;
            m_User = user;
        }
        public RUser MinezaUser
        {
            get
            {
                // The first read stores the app's current user in m_User, so later changes to
                // CurrentUser are not seen until a new user is assigned.
                return m_User ??= m_MinezaApp.User.CurrentUser;
            }
            set
            {
                m_User = value;
            }
        }
        public RApp MinezaApp
        {
            get
            {
                return m_MinezaApp;
            }
            set
            {
                m_MinezaApp = value;
            }
        }
        public bool IsAuthenticated => m_MinezaApp.IsAuthenticated;
        public string Id => MinezaUser.Id;
        public string PhotoURL => MinezaUser.PhotoUrl;
        public string DisplayName => MinezaUser.DisplayName;
        public DateTime? BirthDay => MinezaUser.BirthDay;
        public MINEZA.GenderType? Gender => MinezaUser.Gender;


        public async Task InitAsync()
        {
            // An app that is already present skips the whole setup, including sign-in.
            if (m_MinezaApp != null) return;

            // Id is read through MinezaUser while m_MinezaApp is still null, so a user must have
            // been passed to the constructor for this call to work.
            m_MinezaApp = UserManager.main.MasterUser.MinezaApp.ToClone(Id);
            await m_MinezaApp.InitAsync();

            /// _Signed, _Auth 초기화
            await m_MinezaApp.Relation.SignIn(Id);

            /// _extra의 데이터 초기화
            await m_MinezaApp.UpdateAll();
        }
    }
}
