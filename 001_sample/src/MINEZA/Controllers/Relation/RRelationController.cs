using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LitJson;
using MINEZA.Utils;

namespace MINEZA
{
    [Controller("Rel")]
    public class RRelationController : BaseController
    {
        private DateTime LastRequestTime { get; set; }
        private UpdatableDictionary<string, RUserRelation> Relations { get; set; } = new UpdatableDictionary<string, RUserRelation>();
        private UpdatableDictionary<string, RUserRelation> RelationsToMe { get; set; } = new UpdatableDictionary<string, RUserRelation>();

        public RRelationController(RApp app) : base(app) { }

        public override void SaveCache()
        {
            // The cookie is saved outside the try block, so it is written even if serializing the
            // relations fails, and an exception from it reaches the caller.
            _app.Client.SaveCookie();

            try
            {
                // The whole controller is serialized under StoreKEY. Failures are only logged, so
                // callers never see a cache write error.
                Configs.SetString(StoreKEY, JsonMapper.ToJson(this, false));
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
        }

        public override void LoadCache()
        {
            try
            {
                var cache = Configs.GetString(StoreKEY);
                if (!string.IsNullOrEmpty(cache))
                {
                    // The cached JSON is merged into this instance rather than creating a new one.
                    // An empty value, as written by ClearCache, leaves the current state
                    // untouched.
                    JsonMapper.ToObjectOverride(cache, this);
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
        }

        public override void ClearCache()
        {
            try
            {
                // Clearing writes an empty string, which LoadCache treats as no cache. The
                // in-memory relations and LastRequestTime are not reset here.
                Configs.SetString(StoreKEY, "");
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
        }

        public override async Task<MinezaResponse> UpdateAsync(bool forceAll = false)
        {
            // A forced update passes null to fetch everything. Otherwise the stored watermark is
            // sent, and a never-set LastRequestTime is too early to pass the check in
            // GetRelationAsync, so the first run also fetches everything.
            var response = await GetRelationAsync(date: forceAll ? default(DateTime?) : LastRequestTime.ToUniversalTime());

            if (response)
            {
                // The server's "reqTime" becomes the next incremental start point rather than the
                // local clock. It is only stored on success, so after a failed call the next
                // update asks for the same range again.
                LastRequestTime = ((DateTime) response.RawResult["reqTime"]).ToUniversalTime();

                // Outgoing relations come from the "follow" field and relations toward this user
                // from "follower". Both receive the same forceAll flag as the request.
                Relations.Apply(response.RawResult, "follow", forceAll);
                RelationsToMe.Apply(response.RawResult, "follower", forceAll);
            }

            return response;
        }


        /// <summary>
        /// 유저간의 관계를 얻습니다 / Load users' relations
        /// </summary>
        /// <param name="userId">요청대상 / Request target. Default : 'me'</param>
        /// <param name="date">유효기간 / Expires. Default : Get all</param>
        public async Task<MinezaResponse> GetRelationAsync(string userId = "me", DateTime? date = default)
        {
            // userId is inserted into the path as given. The default "me" refers to the signed-in
            // user.
            var uri = API_URI + "/" + userId;

            // Dates on or before 2000-01-01, including an unset DateTime, send no "t" parameter,
            // so the server returns the full relation list instead of changes since that time.
            if (date != null && date.Value > new DateTime(2000, 1, 1)) //no exceptional date
            {
                // The formatted string has no zone suffix or fractional seconds, so the UTC
                // conversion here is what fixes its meaning. Sub-second precision is dropped.
                uri += "?t=" + date.Value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss");
            }

            return await GetAuthAsync(uri);
        }

        /// <summary>
        /// 어떠한 유저가 요청한 관계 요청을 모두 불러옵니다 / Load relation requests that requested from the user
        /// </summary>
        /// <param name="userId">요청대상 / Request target. Default : 'me'</param>
        public Task<MinezaResponse<RUserRelationRequestList>> GetRequestAsync(string userId = "me")
        {
            return GetAuthAsync<RUserRelationRequestList>(API_URI + "/" + userId + "/Request");
        }

        /// <summary>
        /// 어떠한 유저에게 요청된 관계 요청을 모두 불러옵니다 / Load relation requests that requested to the user
        /// </summary>
        /// <param name="userId">요청대상 / Request target. Default : 'me'</param>
        public Task<MinezaResponse<RUserRelationRequestList>> GetResponseAsync(string userId = "me")
        {
            return GetAuthAsync<RUserRelationRequestList>(API_URI + "/" + userId + "/Response");
        }

        /// <summary>
        /// 유저 관계를 요청합니다 / Request a user relation
        /// </summary>
        /// <param name="targetUserId">요청대상 / Request target</param>
        /// <param name="nameTargetToMe">요청된 유저 표시명 / Target name for the user</param>
        /// <param name="nameMeToTarget">내가 요청한 유저의 표시명 / Target name of the user</param>
        /// <param name="userId">요청유저 / Requester. Default : 'me'</param>
        /// <param name="expires">유효기간 / Expires. Default : One month from now</param>
        public Task<MinezaResponse<RUserRelationRequest>> RequestAsync(string targetUserId, RelationRequestType type, string nameTargetToMe, string nameMeToTarget, DateTime? expires = default, string userId = "me")
        {
            var content = FormPostContent.Take();
            content.Add("type", (int)type);
            content.Add("ntm", nameTargetToMe);
            content.Add("ntt", nameMeToTarget);
            // Without an explicit expiry the request lasts one month from the current UTC time.
            content.Add("exp", expires ?? DateTime.UtcNow.AddMonths(1));

            return PostAuthAsync<RUserRelationRequest>(API_URI + "/" + userId + "/Request/" + targetUserId, content);
        }

        /// <summary>
        /// 유저 관계 요청에 응답합니다 / Respond to a user relation request
        /// </summary>
        /// <param name="requester">요청정보 / Relation request</param>
        /// <param name="requesterType">요청 유형. Accept(수락), Deny(거절), Cancel(취소) / Request type. Accept, Deny or Cancel</param>
        private Task<MinezaResponse> ResponseAsync(RUserRelationRequest requester, string requesterType)
        {
            // The request's target is the responding user, so TargetUserId goes in the owner slot
            // and the original requester's UserId after "/Response/".
            return PatchAsync(API_URI + "/" + requester.TargetUserId + "/Response/" + requester.UserId + "?type=" + requesterType);
        }

        /// <summary>
        /// 유저 관계 요청을 수락합니다 / Accept a user relation
        /// </summary>
        /// <param name="requester">요청정보 / Relation request</param>
        public Task<MinezaResponse> ResponseAcceptAsync(RUserRelationRequest requester)
        {
            return ResponseAsync(requester, "Accept");
        }

        /// <summary>
        /// 유저 관계 요청을 거절합니다 / Deny a user relation
        /// </summary>
        /// <param name="requester">요청정보 / Relation request</param>
        public Task<MinezaResponse> ResponseDenyAsync(RUserRelationRequest requester)
        {
            return ResponseAsync(requester, "Deny");
        }

        /// <summary>
        /// 유저 관계 요청을 취소합니다 / Cancel a user relation
        /// </summary>
        /// <param name="requester">요청정보 / Relation request</param>
        public Task<MinezaResponse> ResponseCancelAsync(RUserRelationRequest requester)
        {
            return ResponseAsync(requester, "Cancel");
        }

        private Task<MinezaResponse> SetRelationAsync(RUserRelation relation, string type, bool active = true)
        {
            // The bool is interpolated as "True" or "False". The relation's own UserId, not "me",
            // selects whose relation is changed.
            return PatchAsync($"{API_URI}/{relation.UserId}/{type}/{relation.TargetUserId}?Active={active}");
        }

        /// <summary>
        /// 지정한 상대방을 팔로우 혹은 언팔로우 합니다 / Follow or unfollow a user
        /// </summary>
        /// <param name="relation">상대방과의 관계</param>
        /// <param name="active">팔로우/언팔로우 여부</param>
        public Task<MinezaResponse> SetFollowAsync(RUserRelation relation, bool active)
        {
            return SetRelationAsync(relation, "Follow", active);
        }

        /// <summary>
        /// 지정한 상대방을 알림 설정 혹은 알림 해제합니다 / Set alarm or unalarm on a user
        /// </summary>
        /// <param name="relation">상대방과의 관계</param>
        /// <param name="active">설정 여부</param>
        public Task<MinezaResponse> SetAlarmAsync(RUserRelation relation, bool active)
        {
            return SetRelationAsync(relation, "Alarm", active);
        }

        /// <summary>
        /// 지정한 상대방을 버프 설정 혹은 해제합니다 / Set subscribe or unsubscribe on a user
        /// </summary>
        /// <param name="relation">상대방과의 관계</param>
        /// <param name="active">설정 여부</param>
        public Task<MinezaResponse> SetSubscribeAsync(RUserRelation relation, bool active)
        {
            return SetRelationAsync(relation, "Subscribe", active);
        }

        /// <summary>
        /// 지정한 상대방을 차단 혹은 차단 해제합니다 / Set block or unblock a user
        /// </summary>
        /// <param name="relation">상대방과의 관계</param>
        /// <param name="active">설정 여부</param>
        public Task<MinezaResponse> SetBlockAsync(RUserRelation relation, bool active)
        {
            return SetRelationAsync(relation, "Block", active);
        }

        /// <summary>
        /// 지정한 상대방을 숨김 혹은 해제합니다 / Hide or unhide a user
        /// </summary>
        /// <param name="relation">상대방과의 관계</param>
        /// <param name="active">설정 여부</param>
        public Task<MinezaResponse> SetHideAsync(RUserRelation relation, bool active)
        {
            return SetRelationAsync(relation, "Hide", active);
        }

        /// <summary>
        /// 대상 사용자의 계정에 로그인 합니다. 관리 신청을 승인한 이후에만 사용이 가능합니다.
        /// </summary>
        public Task<MinezaResponse<RUser>> SignIn(string targetUserId)
        {
            return GetAuthAsync<RUser>(API_URI + "/SignIn/" + targetUserId);
        }

        /// <summary>
        /// 친구목록 / Get friend list
        /// </summary>
        public IEnumerable<RUserRelation> GetFriends(PublicPolicy policy = PublicPolicy.Friend)
        {
            // Only relations whose policy exactly matches the argument are returned. Enumeration
            // is deferred, so the result reflects Relations at the time it is iterated.
            foreach (var relation in Relations.Values)
            {
                if (relation.Policy == policy)
                {
                    yield return relation;
                }
            }
        }

        /// <summary>
        /// 내가 팔로우한 대상들 / Get the targets that i am followed
        /// </summary>
        public IEnumerable<RUserRelation> GetFollows()
        {
            foreach (var relation in Relations.Values)
            {
                if (relation.IsFollow)
                {
                    yield return relation;
                }
            }
        }

        /// <summary>
        /// 내가 관리하는 대상들 / Get the targets that i am master
        /// </summary>
        public IEnumerable<RUserRelation> GetChildren()
        {
            // Managed users are read from relations pointing at this user, not from outgoing ones.
            foreach (var relation in RelationsToMe.Values)
            {
                if (relation.IsMaster)
                {
                    yield return relation;
                }
            }
        }

        /// <summary>
        /// 나를 팔로우하는 소셜그래프 / Get social graphs that are following me
        /// </summary>
        public IEnumerable<RUserRelation> GetFollowers()
        {
            foreach (var relation in RelationsToMe.Values)
            {
                if (relation.IsFollow)
                {
                    yield return relation;
                }
            }
        }

        /// <summary>
        /// 버프 목록 / Get the targets that i am subscribed
        /// </summary>
        public IEnumerable<RUserRelation> GetSubscribes()
        {
            foreach (var relation in Relations.Values)
            {
                if (relation.IsSubscribe)
                {
                    yield return relation;
                }
            }
        }

        /// <summary>
        /// 나를 버프하는 소셜그래프 / Get social graphs that are subscribing me
        /// </summary>
        public IEnumerable<RUserRelation> GetSubscribers()
        {
            foreach (var relation in RelationsToMe.Values)
            {
                if (relation.IsSubscribe)
                {
                    yield return relation;
                }
            }
        }

        /// <summary>
        /// 알림 설정 목록 / Get the targets that i am alarmed
        /// </summary>
        public IEnumerable<RUserRelation> GetAlarmUsers()
        {
            foreach (var relation in Relations.Values)
            {
                if (relation.IsAlarm)
                {
                    yield return relation;
                }
            }
        }

        /// <summary>
        /// 숨김 요소들 / Get the targets that i am hided
        /// </summary>
        public IEnumerable<RUserRelation> GetHideUsers()
        {
            foreach (var relation in Relations.Values)
            {
                if (relation.IsHidden)
                {
                    yield return relation;
                }
            }
        }

        /// <summary>
        /// 차단 대상들 / Get the targets that i am blocked
        /// </summary>
        public IEnumerable<RUserRelation> GetBlockUsers()
        {
            foreach (var relation in Relations.Values)
            {
                if (relation.IsBlock)
                {
                    yield return relation;
                }
            }
        }
    }
}
