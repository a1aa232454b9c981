/*
 * In-process rule tests for models and caching, with no server. They cover the id and update-time
 * comparers, profile completeness, enums derived from server text, the vision test outcome, and
 * how paged results replace or extend a DynamicData SourceCache. Only the token test stores
 * settings, so only SignInTokenTests derives from PreferencesTestBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using Lorvobex.AuthenticationService.Models;
using QuabeDex.Common.Enums;
using QuabeDex.Commons;
using QuabeDex.Data.Comparers;
using QuabeDex.Data.Models;
using QuabeDex.Data.Models.Accounts;
using QuabeDex.Data.Models.Appointments;
using QuabeDex.Data.Models.Inboxes;
using QuabeDex.Extensions;
using QuabeDex.Services.Profiles;
using Xunit;

namespace QuabeDex.Tests
{
    public class DataRulesTests
    {
        [Fact]
        public void ComparersMatchByIdOrByUpdateTime()
        {
            var date = DateTimeOffset.Now;
            // Models 0 and 1 share Id 1 but differ in UpdatedAt; models 0 and 2 share UpdatedAt
            // but differ in Id.
            var models = new[] { new BaseModelWithCreatedDate { Id = 1, UpdatedAt = date }, new BaseModelWithCreatedDate { Id = 1, UpdatedAt = date.AddDays(1) }, new BaseModelWithCreatedDate { Id = 2, UpdatedAt = date } };

            // Distinct keeps the first model of each Id, which leaves ids 1 and 2 in that order.
            Assert.Equal(new long[] { 1, 2 }, models.Distinct(new ModelWithIdComparer()).Select(x => x.Id));
            // The update-time comparer ignores Id: models 0 and 2 are equal, while models 0 and 1
            // are not.
            Assert.True(new ModelWithUpdatedDateComparer().Equals(models[0], models[2]));
            Assert.False(new ModelWithUpdatedDateComparer().Equals(models[0], models[1]));
        }

        /// <summary>
        /// The first row has all four fields; each later row removes one of them and expects an
        /// incomplete profile.
        /// </summary>
        [Theory]
        [InlineData("Street 1", true, "0812", "M", true)]
        [InlineData(" ", true, "0812", "M", false)]
        [InlineData("Street 1", false, "0812", "M", false)]
        [InlineData("Street 1", true, null, "M", false)]
        [InlineData("Street 1", true, "0812", "", false)]
        public void ProfileIsCompleteWithAddressBirthDateMobileAndGender(string address, bool hasDob, string mobile, string gender, bool complete)
        {
            // The rows show that a whitespace-only address, a null mobile and an empty gender each
            // count as missing.
            var patient = new Patient { Address = address, Dob = hasDob ? DateTimeOffset.Now : (DateTimeOffset?)null, Mobile = mobile, Gender = gender };

            Assert.Equal(complete, patient.IsProfileComplete);
        }

        [Theory]
        [InlineData("A101", VisitType.Adult)]
        [InlineData("G502", VisitType.Children)]
        [InlineData("a101", VisitType.Online)]
        [InlineData(null, VisitType.Online)]
        public void AppointmentVisitTypeFollowsServiceUnit(string serviceUnitId, VisitType visitType)
        {
            // A101 gives Adult and G502 gives Children, while lowercase a101 and null both give
            // Online, so the match is case-sensitive.
            Assert.Equal(visitType, new Appointment { ServiceUnitId = serviceUnitId }.VisitType);
        }

        [Theory]
        [InlineData("promo", InboxType.Promo)]
        [InlineData("appointment_reminder", InboxType.AppointmentReminder)]
        [InlineData("unknown", InboxType.General)]
        [InlineData(null, InboxType.General)]
        public void InboxTypeFollowsTheServersTypeText(string typeRaw, InboxType type)
        {
            // Type text the enum does not know, or no text at all, falls back to General.
            Assert.Equal(type, new Inbox { TypeRaw = typeRaw }.Type);
        }

        [Fact]
        public void VisionTestPassesOnlyWhenEveryEyeOfEveryTestWasRight()
        {
            // Builds one test result whose left and right eyes succeed as given.
            Result Test(bool left, bool right) => new Result { Eye = new Eye { Left = new Answer { IsSuccess = left }, Right = new Answer { IsSuccess = right } } };

            Assert.True(new VisionTest { Result = new List<Result> { Test(true, true), Test(true, true) } }.IsSuccess());
            // A single wrong eye in any one result fails the whole vision test.
            Assert.False(new VisionTest { Result = new List<Result> { Test(true, true), Test(true, false) } }.IsSuccess());
        }

        [Fact]
        public void FirstPageReplacesTheCacheAndLaterPagesAddToIt()
        {
            var date = DateTimeOffset.Now;
            // The cache is keyed by Id.
            using var cache = new SourceCache<BaseModelWithCreatedDate, long>(x => x.Id);
            // With no page argument the update is treated as the first page.
            cache.UpdateSourceCacheUsingUpdatedAt(new[] { new BaseModelWithCreatedDate { Id = 1, UpdatedAt = date }, new BaseModelWithCreatedDate { Id = 2, UpdatedAt = date } });
            // Page 2 adds to the cache instead of replacing it, giving keys 1, 2 and 3.
            cache.UpdateSourceCacheUsingUpdatedAt(new[] { new BaseModelWithCreatedDate { Id = 3, UpdatedAt = date } }, page: 2);
            Assert.Equal(new long[] { 1, 2, 3 }, cache.Keys.OrderBy(x => x));

            var changed = new BaseModelWithCreatedDate { Id = 2, UpdatedAt = date.AddMinutes(1) };
            // A first-page update replaces the cache contents, so ids 1 and 3 disappear. Its newer
            // UpdatedAt also makes the new object replace the stored one for id 2.
            cache.UpdateSourceCacheUsingUpdatedAt(new[] { changed });
            Assert.Equal(new long[] { 2 }, cache.Keys);
            Assert.Same(changed, cache.Lookup(2).Value);
        }
    }

    public class SignInTokenTests : PreferencesTestBase
    {
        [Fact]
        public async Task TokenSavedAtLoginIsTheOneRequestsSend()
        {
            var settings = new Settings();
            // The API service is null, so saving a user here goes through settings only.
            await new ProfileService(apiService: null, settings: settings).SaveUser(new User { AccessToken = "abc" });

            Assert.True(settings.IsLogin);
            // A new HttpHelper reads the token back from the stored settings, which is the value
            // the handler sends as the Bearer token.
            Assert.Equal("abc", await new HttpHelper().GetTokenAsync());
        }
    }
}
