/*
 * Tests for the common library: the IoC container, localization, formatting helpers, message
 * boxes, the Guide helper and XML serialization. The small types at the top serve only as
 * registration targets and serialization subjects. IoC and Localization keep static state, so the
 * tests that need a first start-up or a first read run their code in a new AppDomain through
 * InFreshDomain, which passes the answer back as domain data under "result".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Microsoft.Xbox.Input;
using Microsoft.Xbox.Samples.Video.Common;
using Microsoft.Xbox.Samples.Video.Common.DependencyInjection;
using Microsoft.Xbox.Samples.Video.Common.Helpers;
using Microsoft.Xbox.Samples.Video.Common.InversionOfControl;
using Microsoft.Xbox.Samples.Video.Common.Resources;
using Microsoft.Xbox.Samples.Video.Common.Serialization;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Tests
{
    public interface IGreeter
    {
        string Greet();
    }

    public interface IFarewell
    {
    }

    /// <summary>
    /// Greeter implements both interfaces, so two singleton registrations of one class can show
    /// that they share an instance.
    /// </summary>
    public class Greeter : IGreeter, IFarewell
    {
        public string Greet()
        {
            return "hello";
        }
    }

    public class GreetingUser
    {
        /// <summary>
        /// Buildup fills this property. Getting GreetingUser, which is never registered, fills it
        /// too.
        /// </summary>
        [Inject]
        public IGreeter Greeter { get; set; }
    }

    public class Preferences
    {
        public string Name { get; set; }

        public List<int> Numbers { get; set; }
    }

    public class CommonTests : ConsoleTestBase
    {
        [Fact]
        public void IoCSharesSingletonsInjectsPropertiesAndReportsMissingRegistrations()
        {
            IoC.RegisterAsSingleton<IGreeter, Greeter>();
            IoC.RegisterAsSingleton<IFarewell, Greeter>();
            // The singleton is kept per concrete class, not per interface, so IGreeter and
            // IFarewell give the same Greeter.
            Assert.Same(IoC.Get<IGreeter>(), IoC.Get<IFarewell>());

            GreetingUser user = new GreetingUser();
            IoC.Buildup(user);
            Assert.Same(IoC.Get<IGreeter>(), user.Greeter);
            Assert.Same(IoC.Get<IGreeter>(), IoC.Get<GreetingUser>().Greeter);

            IoC.Unregister(typeof(IGreeter));
            Assert.False(IoC.IsRegistered(typeof(IGreeter)));
            IoC.Register<IGreeter, Greeter>();
            // After Unregister, a plain Register gives a new instance on every Get.
            Assert.NotSame(IoC.Get<IGreeter>(), IoC.Get<IGreeter>());

            ArgumentException missing = Assert.ThrowsAny<ArgumentException>(() => IoC.Get<IComparable>());
            Assert.Equal("missing registration:System.IComparable", missing.Message);
            // Registering an interface that is already registered throws.
            Assert.ThrowsAny<ArgumentException>(() => IoC.Register<IGreeter, Greeter>());
        }

        [Fact]
        public void IoCMakesOtherThreadsWaitUntilStartUpIsReady()
        {
            // a fresh domain, so that no earlier start-up has declared ready
            Assert.Equal("init thread resolved; other thread waited; other thread resolved", InFreshDomain(StartUp));
        }

        /// <summary>
        /// Runs the callback in a new application domain, where the static state is new, and
        /// returns the "result" it set there.
        /// </summary>
        private static object InFreshDomain(CrossAppDomainDelegate callback)
        {
            // The new domain takes the current setup information, so it finds the same assemblies
            // and can run StartUp.
            AppDomain domain = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(callback);
                return domain.GetData("result");
            }
            finally
            {
                // The domain is unloaded in finally, even when the callback throws.
                AppDomain.Unload(domain);
            }
        }

        private static void StartUp()
        {
            List<string> log = new List<string>();
            // DeclareInit marks this thread as the one doing start-up: it may resolve at once,
            // while Get on any other thread blocks until DeclareReady.
            IoC.DeclareInit();
            IoC.RegisterAsSingleton<IGreeter, Greeter>();
            log.Add(IoC.Get<IGreeter>() != null ? "init thread resolved" : "init thread failed");

            Thread other = new Thread(() => { IoC.Get<IGreeter>(); lock (log) log.Add("other thread resolved"); });
            other.Start();
            // The 300 ms give the other thread time to reach Get. If Get didn't block, "other
            // thread resolved" would be logged before "other thread waited" and the expected
            // string would not match.
            Thread.Sleep(300);
            lock (log) log.Add("other thread waited");
            IoC.DeclareReady();
            // The join is capped at 5 s so a thread that never wakes fails the test instead of
            // hanging it.
            other.Join(5000);
            AppDomain.CurrentDomain.SetData("result", string.Join("; ", log.ToArray()));
        }

        [Fact]
        public void LocalizationReadsTheConsoleCultureAndFallsBackToEnglish()
        {
            Assert.Equal("back", Localization.GetByLocalizationKey("LegendBack"));
            // A missing key gives the key and a note instead of throwing.
            Assert.Equal("NoSuchKey resource key not found", Localization.GetByLocalizationKey("NoSuchKey"));
            Assert.Equal("Watching a video", Localization.Format("PresenceVideoWatchingStatus", "a video"));
            Assert.Equal("1,234", Localization.Format(1234));
            Assert.Equal("en", Localization.CurrentCulture);
            Assert.False(Localization.CultureDiffersFromActiveCulture("en-US"));
            Assert.True(Localization.IsLocaleUs);

            try
            {
                // Korean is unsupported, so the flag is set and lookups stay in English. The
                // finally block restores en-us so later tests see the usual culture.
                Localization.InitializeCultureInfo("ko-kr");
                Assert.True(Localization.UnsupportedUserLanguage);
                Assert.Equal("en", Localization.CurrentCulture);
                Assert.Equal("back", Localization.GetByLocalizationKey("LegendBack"));
                Assert.True(Localization.CultureDiffersFromActiveCulture("ko-kr"));
            }
            finally
            {
                Localization.InitializeCultureInfo("en-us");
            }
            Assert.False(Localization.UnsupportedUserLanguage);
        }

        [Fact]
        public void TheConsoleLocaleNamesItsRegion()
        {
            // a fresh domain, so that Localization reads the console's settings anew
            Assert.Equal("en-dk", InFreshDomain(ReadDanishConsole));
        }

        private static void ReadDanishConsole()
        {
            // The locale is set before Localization is first touched in this domain, since
            // Localization reads the console's settings only then.
            Microsoft.Xbox.Controls.RuntimeHelpers.ConsoleLocale = (uint)Microsoft.Xbox.Controls.RuntimeHelpers.Locale.DK;
            AppDomain.CurrentDomain.SetData("result", Localization.ConsoleCultureLocale);
        }

        [Fact]
        public void ClosedCaptionLanguagesCarryTheirThreeLetterLanguageCodes()
        {
            foreach (string language in new[] { "en", "fr", "de", "es", "it", "ja", "pt" })
            {
                // The dictionary's values are three-letter codes, for example "fr" gives "fra",
                // the form AppTests stores as ClosedCaptionLanguage.
                Assert.Contains(new CultureInfo(language).ThreeLetterISOLanguageName, Settings.ClosedCaptionLanguages.Values);
            }
        }

        [Fact]
        public void HelpersFormatCountsTimesAndRatings()
        {
            Assert.Equal("1 item", 1.ToFormattedItemString());
            Assert.Equal("0 items", 0.ToFormattedItemString());
            // 90.9 minutes shows as "90 min": the fraction is dropped, not rounded.
            Assert.Equal("90 min", TimeSpan.FromMinutes(90.9).ToFormattedString());
            Assert.Equal("All allowed", ContentRatingHelper.GetSematicRatingValue(1, 0, 255));
            Assert.Equal("TV-14", ContentRatingHelper.GetTvSematicRatingValue(0, 10));
            Assert.Equal("PG13", ContentRatingHelper.GetMovieSematicRatingValue(0, 4));
            Assert.Equal(string.Empty, ContentRatingHelper.GetSematicRatingValue(2, 1, 10));
        }

        [Fact]
        public void MessageBoxesOpenForTheEngagedKinectUserOrThePlayer()
        {
            MessageBoxHelper helper = new MessageBoxHelper() { Title = "Title" };
            // A title alone isn't enough; Show throws until Text is set.
            Assert.Throws<InvalidOperationException>(() => helper.Show());

            helper.Text = "Text";
            helper.ButtonStrings.Add("OK");
            helper.Show(2);
            // Outside Kinect input the box opens with no tracking id.
            Assert.Null(MessageBox.Open.TrackingId);

            Kinect.CurrentInputModality = InputModality.Kinect;
            // With Kinect as the input modality, the engaged user's tracking id, 77 here, goes to
            // the box.
            Kinect.EngagedUserInformation = new UserInformation(77, 254);
            helper.Show(2);
            Assert.Equal(77, MessageBox.Open.TrackingId);
            Assert.Equal("Text", MessageBox.Open.Text);
        }

        [Fact]
        public void GuideHelperWaitsForTheGuideToClose()
        {
            bool ran = false;
            NuiGuideHelper.ShowTroubleshooting();
            Assert.True(NuiGuideHelper.GuideIsVisible());
            NuiGuideHelper.BeginInvokeWhenGuideNotVisible(new Action(() => ran = true), new object[0]);

            // While the Guide stays visible, 1.2 s of dispatching must not run the queued action;
            // once it closes, the action runs within 3 s.
            Dispatch.For(1.2);
            Assert.False(ran);
            Guide.IsVisible = false;
            Dispatch.Until(() => ran, 3);
            Assert.True(ran);
        }

        [Fact]
        public void XmlSerializationRoundTrips()
        {
            string xml = XmlSerialization.Serialize(new Preferences() { Name = "Ada", Numbers = new List<int>() { 1, 2 } });
            Preferences back = XmlSerialization.Deserialize<Preferences>(xml);
            Assert.Equal("Ada", back.Name);
            Assert.Equal(new[] { 1, 2 }, back.Numbers);
            // The untyped Deserialize reads the same XML as the generic one.
            Assert.Equal("Ada", ((Preferences)XmlSerialization.Deserialize(typeof(Preferences), xml)).Name);
        }
    }
}
