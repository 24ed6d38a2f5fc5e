using System;
using System.IO;
using System.Threading.Tasks;
using LitJson;
using MINEZA.Utils;
using UnityEngine;

namespace MINEZA
{
    /// <summary>
    /// 사용자 / Accounts: sign up (e-mail, anonymous, sub-account), sign in and out, convert, delete, profile and photo.
    /// CurrentUser is one object for the app's life, refilled from each reply about the signed-in user.
    /// </summary>
    [Controller("User")]
    public class RUserController : BaseController
    {
        public RUser CurrentUser { get; } = new RUser();

        public bool IsAuthenticated => CurrentUser.Id != null;

        public RUserController(RApp app) : base(app) { }

        /// <summary>
        /// 로그인한 사용자를 갱신합니다 / Reads the signed-in user; clears CurrentUser when no one is.
        /// </summary>
        public override async Task<MinezaResponse> UpdateAsync(bool force = false)
        {
            return Keep(await GetAsync<RUser>(API_URI + "/me"), true);
        }

        /// <summary>
        /// 회원가입 / Makes an e-mail account and signs in to it.
        /// </summary>
        /// <param name="persistent">로그인 유지 / Keep the session over restarts</param>
        public async Task<MinezaResponse> SignUpAsync(bool persistent, string userName, string password, string email, string displayName, GenderType? gender = null, DateTime? birthDay = null)
        {
            var content = Profile(displayName, gender, birthDay);
            content.Add("userName", userName);
            content.Add("password", password);
            content.Add("email", email);
            content.Add("persistent", persistent);
            return Keep(await PostAsync<RUser>(API_URI + "/SignUp", content), true);
        }

        /// <summary>
        /// 익명 회원가입 / Makes an account with no e-mail or password and signs in to it.
        /// </summary>
        public async Task<MinezaResponse> SignUpAnonymousAsync(bool persistent, string displayName, GenderType? gender = null, DateTime? birthDay = null)
        {
            var content = Profile(displayName, gender, birthDay);
            content.Add("persistent", persistent);
            return Keep(await PostAsync<RUser>(API_URI + "/SignUpAnonymous", content), true);
        }

        /// <summary>
        /// 하위 계정 생성 / Makes a child account managed by the signed-in user, who stays signed in.
        /// </summary>
        public Task<MinezaResponse<RUser>> SignUpSubAccountAsync(bool persistent, string displayName, GenderType gender, DateTime birthDay)
        {
            var content = Profile(displayName, gender, birthDay);
            content.Add("persistent", persistent);
            return PostAuthAsync<RUser>(API_URI + "/me/Sub", content);
        }

        /// <summary>
        /// 아이디 사용 가능 여부 / Succeeds when the id (e-mail) is still free; DuplicatedField when it is taken.
        /// </summary>
        public Task<MinezaResponse> ValidEmailAsync(string id)
        {
            return GetAsync(API_URI + "/Valid?email=" + Escape(id));
        }

        public async Task<MinezaResponse> SignInAsync(string email, string password, bool persistent = false)
        {
            var content = FormPostContent.Take();
            content.Add("email", email);
            content.Add("password", password);
            content.Add("persistent", persistent);
            return Keep(await PostAsync<RUser>(API_URI + "/SignIn", content), true);
        }

        public async Task<MinezaResponse> SignOutAsync()
        {
            var response = await PostAsync(API_URI + "/SignOut", FormPostContent.Take());
            if (response)
                CurrentUser.Clear();
            return response;
        }

        /// <summary>
        /// 계정 전환 / Gives an anonymous account an e-mail and password.
        /// </summary>
        public async Task<MinezaResponse> AccountConvertingAsync(RUser user, string email, string password)
        {
            var content = FormPostContent.Take();
            content.Add("email", email);
            content.Add("password", password);
            return Keep(await PostAuthAsync<RUser>(API_URI + "/" + Escape(user.Id) + "/Convert", content), true);
        }

        /// <summary>
        /// 계정 삭제 / Deletes an account (mine or a child's); the display name confirms it.
        /// </summary>
        public async Task<MinezaResponse> DeleteAccount(string userId, string displayName)
        {
            var response = await DeleteAuthAsync(API_URI + "/" + Escape(userId) + "?name=" + Escape(displayName));
            if (response && userId == CurrentUser.Id)
                CurrentUser.Clear();
            return response;
        }

        /// <summary>
        /// 프로필 수정 / Changes the given fields only (null keeps a field); the birthday is kept to the second.
        /// </summary>
        public async Task<MinezaResponse> SetUserAsync(RUser user, string displayName = null, GenderType? gender = null, DateTime? birthDay = null)
        {
            var mine = user.Id == null || user.Id == CurrentUser.Id;
            return Keep(await PatchAuthAsync<RUser>(API_URI + "/" + Escape(user.Id ?? "me"), Profile(displayName, gender, birthDay)), mine);
        }

        public Task<MinezaResponse> UploadPhotoAsync(FileInfo file)
        {
            return UploadPhotoAsync(new FileWritableContent(file), "me");
        }

        public Task<MinezaResponse> UploadPhotoAsync(Texture2D texture, string userId = "me")
        {
            return UploadPhotoAsync(new ImageWritableContent("photo.png", texture), userId);
        }

        async Task<MinezaResponse> UploadPhotoAsync(IWritableContent photo, string userId)
        {
            var content = FormPostContent.Take();
            content.Add("photo", photo);
            return Keep(await PostAuthAsync<RUser>(API_URI + "/" + Escape(userId) + "/Photo", content), userId == "me" || userId == CurrentUser.Id);
        }

        static FormPostContent Profile(string displayName, GenderType? gender, DateTime? birthDay)
        {
            var content = FormPostContent.Take();
            if (displayName != null) content.Add("displayName", displayName);
            if (gender != null) content.Add("gender", gender.Value);
            if (birthDay != null) content.Add("birthDay", birthDay.Value);
            return content;
        }

        /// <summary>
        /// Takes a reply about the signed-in user into CurrentUser; Unauthorized means no one is signed in.
        /// </summary>
        MinezaResponse Keep(MinezaResponse<RUser> response, bool mine)
        {
            if (response && mine)
            {
                CurrentUser.Clear();
                JsonMapper.ToObjectOverride(response.RawResult.ToJson(), CurrentUser);
            }
            else if (response.Status == ResultStatus.Unauthorized)
            {
                CurrentUser.Clear();
            }
            return response;
        }
    }
}
