// Test helpers around the host stand-in (the phone the app runs on): a fresh properties file (the
// phone's storage) per test, phones started on it, and the app's texts in a given language.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using APPSaisieFrais.Resx;
using SaisieFrais.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace APPSaisieFrais.Tests
{
    public sealed class PhoneFixture : IDisposable
    {
        readonly List<Phone> phones = new List<Phone>();
        readonly string folder = Path.Combine(Path.GetTempPath(), "saisiefrais-tests", Guid.NewGuid().ToString("N"));

        public string PropertiesFile => Path.Combine(folder, "properties.json");

        /// <summary>Launches the app on the phone; stored, when given, is what Application.Properties
        /// holds from earlier launches.</summary>
        public Phone Start(IDictionary<string, object> stored = null)
        {
            if (stored != null) SaisieFrais.Host.PropertiesFile.Write(PropertiesFile, stored);
            var phone = new Phone(PropertiesFile);
            phones.Add(phone);
            return phone;
        }

        /// <summary>Launches the app with a stored language and signs in through the login page; the
        /// screen after it is phone.Screen().</summary>
        public Phone SignIn(string login, string language = "FR")
        {
            var phone = Start(new Dictionary<string, object> { ["language"] = language });
            phone.Run("type tbxId " + login);
            phone.Run("type tbxMDP secret");
            phone.Run("tap " + Text(language.ToLowerInvariant(), "LOGIN_CONNECTION"));
            return phone;
        }

        /// <summary>The app's text for key in a language ("fr", "es", "it").</summary>
        public static string Text(string language, string key) =>
            AppResources.ResourceManager.GetString(key, language == "fr" ? CultureInfo.InvariantCulture : new CultureInfo(language));

        public void Dispose()
        {
            foreach (var phone in phones) phone.Dispose();
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }
    }
}
