/*
 * Exercises the account scene's register, sign-in and password-reset forms, the main menu with its
 * update check and options, and the version error scene. Results are read from toasts, shown
 * panels and logged URL opens. Register fills and submits the new-account form, then runs five
 * frames so that callers can read the toast it set.
 */
using System.IO;
using CX.Privacy.Behaviours;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Orion.Tests
{
	/// <summary>
	/// The account, main menu (with its update check) and version error scenes as the example
	/// builds them.
	/// </summary>
	public class ScenesTests : PhoneTest
	{
		/// <summary>
		/// These are path prefixes for the new-account and existing-account panels. A field or
		/// button name is appended to each.
		/// </summary>
		const string New = "Account/Unsecured/New/";
		const string Existing = "Account/Unsecured/Existing/";

		void Register(string email, string password, string again)
		{
			Host.Type(New + "Email", email);
			Host.Type(New + "Password1", password);
			Host.Type(New + "Password2", again);
			Host.Tap(New + "Register");
			Host.Frames(5);
		}

		[Fact]
		public void RegisteringSecuresTheAccountAndReturnsToTheMenu()
		{
			Host.Start(OtherScenes.UserAccount);
			Assert.True(Shown(New));
			Assert.False(Shown("Account/Secured"));
			// A valid registration shows its toast and the loading panel. By 3.6 s the scene has
			// moved to the menu, and reopening the account shows the secured panel with the
			// registered email.
			Register("player@example.com", "secret", "secret");
			Assert.Equal("Done! Please check your email for verification message.", Text("Account/Toast"));
			Assert.True(Shown("Account/Loading"));
			Host.Wait(3.6f);
			Assert.True(Shown("Menu/Play"));

			Host.Tap("Menu/Account");
			Host.Frame();
			Assert.True(Shown("Account/Secured"));
			Assert.Equal("player@example.com", Text("Account/Secured/Email"));
			Host.Tap("Account/Secured/Back");
			Host.Frames(2);
			Assert.True(Shown("Menu/Play"));
		}

		[Fact]
		public void RegisterChecksTheFormAndTheToastClearsAfterItsTime()
		{
			Host.Start(OtherScenes.UserAccount);
			// A three-character password is refused for its length.
			Register("player@example.com", "abc", "abc");
			Assert.Equal("Password must be at least 4 characters", Text("Account/Toast"));
			Host.Wait(3);
			// Passwords that differ only in letter case count as a mismatch.
			Register("player@example.com", "secret", "secreT");
			// the first toast's time is up, not this one's
			Host.Wait(1.5f);
			Assert.Equal("Passwords do not match", Text("Account/Toast"));
			// An empty email is refused with a red toast. Five seconds later the toast is blank
			// and the form is still up.
			Register("", "secret", "secret");
			Assert.Equal("Please enter a valid email address", Text("Account/Toast"));
			Assert.Equal(Color.red, Host.Find("Account/Toast").GetComponent<Text>().color);
			Host.Wait(5);
			Assert.Equal("", Text("Account/Toast"));
			Assert.True(Shown(New));
		}

		[Fact]
		public void ASecondDeviceSignsInToTheAccountAfterAPasswordReset()
		{
			// the first device registers; the second shares its server only
			string first = Path.Combine(dataPath, "first");
			Host.Reset(first);
			Host.Start(OtherScenes.UserAccount);
			Register("player@example.com", "secret", "secret");
			// Resetting to the test's own folder and copying only the server file gives a device
			// with no local account on the same server.
			Host.Reset(dataPath);
			File.Copy(Path.Combine(first, "braincloud-server.json"), Path.Combine(dataPath, "braincloud-server.json"));

			Host.Start(OtherScenes.UserAccount);
			// Registering the taken email fails and switches to the sign-in panel. A wrong
			// password then shows its toast without the loading panel.
			Register("player@example.com", "other", "other");
			Assert.Equal("Account already exists. Try signing in.", Text("Account/Toast"));
			Assert.True(Shown(Existing));
			Host.Type(Existing + "Email", "player@example.com");
			Host.Type(Existing + "Password", "wrong");
			Host.Tap(Existing + "SignIn");
			Host.Frames(5);
			Assert.Equal("Incorrect password.", Text("Account/Toast"));
			Assert.False(Shown("Account/Loading"));

			// Forgot carries the typed email into the reset form. After the reset, the sign-in
			// panel returns with its password field emptied.
			Host.Tap(Existing + "Forgot");
			Assert.Equal("player@example.com", Host.Find("Account/Unsecured/Forgot/Email").GetComponent<InputField>().text);
			Host.Tap("Account/Unsecured/Forgot/Reset");
			Host.Frames(5);
			Assert.Equal("We sent you an Email to reset your password.", Text("Account/Toast"));
			Assert.True(Shown(Existing));
			Assert.Equal("", Host.Find(Existing + "Password").GetComponent<InputField>().text);

			// With the right password, the second device signs in and caches the linked email.
			Host.Type(Existing + "Password", "secret");
			Host.Tap(Existing + "SignIn");
			Host.Frames(8);
			Assert.Equal("Sign In Succeeded. Welcome!", Text("Account/Toast"));
			Assert.Equal("player@example.com", Object.FindObjectOfType<OrionCloud>().GetCachedLinkedEmailAccount());
		}

		[Fact]
		public void AccountErrorsForUnknownEmailsAndEscapeSteersBack()
		{
			Host.Start(OtherScenes.UserAccount);
			// An email the server does not know fails both sign-in and password reset, each with
			// its own toast. Escape steps back from reset to sign-in, then to the menu.
			Host.Tap(New + "SignIn");
			Host.Type(Existing + "Email", "nobody@example.com");
			Host.Tap(Existing + "SignIn");
			Host.Frames(5);
			Assert.Equal("Failed to restore account.", Text("Account/Toast"));
			Host.Tap(Existing + "Forgot");
			Host.Tap("Account/Unsecured/Forgot/Reset");
			Host.Frames(5);
			Assert.Equal("Failed reset password.", Text("Account/Toast"));
			Host.Key(KeyCode.Escape);
			Assert.True(Shown(Existing));
			Host.Key(KeyCode.Escape);
			Host.Frames(2);
			Assert.True(Shown("Menu/Play"));
		}

		[Fact]
		public void MainMenuShowsAnAvailableUpdateWhoseButtonOpensTheStore()
		{
			// The checking panel shows at start and then gives way to the optional-update panel.
			// Its button opens the store link that ServeVersions returned.
			string store = ServeVersions("1.1.0", "1.0.0");
			Host.Start(OtherScenes.MainMenu);
			Assert.True(Shown("Updates/Checking"));
			Until(() => Shown("Updates/Available"));
			Assert.False(Shown("Updates/Checking"));
			Assert.False(Shown("Updates/Required"));
			Host.Tap("Updates/Available/Update");
			Assert.True(Logged("OpenURL " + store));
		}

		[Fact]
		public void ARequiredUpdateStopsThePhoneAtTheVersionError()
		{
			// With an update required, Play leads to the version error scene instead of the phone.
			// Its Update button opens the update link, and Back returns to the menu.
			ServeVersions("2.0.0", "2.0.0");
			Host.Start(OtherScenes.MainMenu);
			Until(() => Shown("Updates/Required"));
			Host.Tap("Menu/Play");
			Host.Wait(1);
			Assert.Null(Host.Find("OS"));
			Assert.Equal("This version is no longer supported. Please update.", Text("VersionError"));
			Host.Tap("VersionError/Update");
			Assert.True(Logged("OpenURL http://127.0.0.1:8080/update"));
			Host.Tap("VersionError/Back");
			Assert.True(Shown("Menu/Play"));
		}

		[Fact]
		public void VersionErrorFallsBackToTheCommunityLinkAndHidesButtonsWithoutOne()
		{
			// Without an update link, the Update button falls back to the community link. With
			// neither link, reloading the scene hides both Update and Back.
			SetVariable("link_update", "");
			Host.Start(OtherScenes.VersionError);
			Host.Tap("VersionError/Update");
			Assert.True(Logged("OpenURL http://127.0.0.1:8080/community"));
			Host.Key(KeyCode.Escape);
			Host.Frame();
			Assert.True(Shown("Menu/Play"));

			SetVariable("link_community", "");
			Host.Execute("load " + OtherScenes.VersionError);
			Assert.False(Shown("VersionError/Update"));
			Assert.False(Shown("VersionError/Back"));
		}

		[Fact]
		public void MainMenuOptionsOpenTheirLinksAndEscapeClosesThem()
		{
			Host.Start(OtherScenes.MainMenu);
			// Options replaces the menu. Its privacy entry shows exactly when the consent manager
			// says the user qualifies, and Escape brings the menu back.
			Host.Frame();
			Assert.Equal("PLAY", Text("Menu/Play/Text"));
			Host.Tap("Menu/Options");
			Host.Frame();
			Assert.True(Shown("Options/Back"));
			Assert.False(Shown("Menu"));
			Assert.Equal(Host.Find("Privacy").GetComponent<PrivacyConsentManager>().IsUserQualifiedForConsent(), Shown("Options/Privacy"));
			Host.Tap("Options/ContactUs");
			Assert.True(Logged("OpenURL mailto:support@studio.example?subject=Support"));
			Host.Tap("Options/MoreGames");
			Assert.True(Logged("[ads] showing more games"));
			Host.Key(KeyCode.Escape);
			Host.Frame();
			Assert.False(Shown("Options"));
			Assert.True(Shown("Menu"));

			// The consent panel also hides the menu until it is closed. Play still starts the
			// phone afterwards.
			Host.Find("Privacy").GetComponent<PrivacyConsentManager>().ShowUI(true);
			Host.Frame();
			Assert.False(Shown("Menu"));
			Host.Tap("Privacy/Panel/Policy");
			Assert.True(Logged("OpenURL https://www.studio.example/privacy-policy/"));
			Host.Tap("Privacy/Panel/Close");
			Host.Frame();
			Assert.True(Shown("Menu"));

			Host.Tap("Menu/Play");
			Host.Wait(0.5f);
			Assert.NotNull(Host.Find("OS"));
		}
	}
}
