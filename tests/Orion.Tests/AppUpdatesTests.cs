/*
 * Exercises the update check against a LocalServer that serves the online settings XML. Each case
 * points the build profile at a served or missing file, starts a check, and polls with Until until
 * a callback or event has fired. LocalServer picks a free loopback port by binding a TcpListener
 * to port 0 and then listens on that address with HttpListener. It answers each request from a
 * locked table of paths and bytes and counts requests, so the checker test can tell whether the
 * server was asked again.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LordaRel;
using LORDAVIO.AppUpdates.API;
using LORDAVIO.AppUpdates.Behaviours;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Orion.Tests
{
	/// <summary>
	/// Online settings read from the build profile's address, the version compared with the
	/// app's (1.0.0), the checker's events and interval, the store page.
	/// </summary>
	public class AppUpdatesTests : ApiTest
	{
		/// <summary>
		/// An equal version is the latest, a higher one is available, and a min_version above 1.0.0
		/// makes the update required. An entry for the DEFAULT profile is read but one for beta is
		/// not, and an android platform attribute gives Unknown.
		/// </summary>
		[Theory]
		[InlineData("version=\"1.0.0\"", UpdateStatus.LatestVersion)]
		[InlineData("version=\"1.1.0\"", UpdateStatus.UpdateAvailable)]
		[InlineData("version=\"1.1.0\" min_version=\"1.0.1\"", UpdateStatus.UpdateRequired)]
		[InlineData("version=\"2.0.0\" profile=\"DEFAULT\"", UpdateStatus.UpdateAvailable)]
		[InlineData("version=\"2.0.0\" profile=\"beta\"", UpdateStatus.Unknown)]
		[InlineData("version=\"2.0.0\" platform=\"android\"", UpdateStatus.Unknown)]
		public void VersionComparedForThisProfileAndPlatform(string version, UpdateStatus status)
		{
			Assert.Equal(status, CheckVersions(version));
		}

		[Fact]
		public void FailedOrUnreadableSettings()
		{
			// LocalServer answers the missing file with 404, so the check fails with the load
			// message.
			CxApi.Settings.BuildProfile.onlineSettingsURL = Server().url + "missing.xml";
			Assert.Equal("Failed to load online version info", Failure());

			// With online settings switched off, the check fails with the build-profile message
			// instead.
			CxApi.Settings.BuildProfile.onlineSettings = false;
			Assert.Equal("Version checking requires valid online settings configured in the BuildProfile", Failure());

			CxApi.Settings.BuildProfile.onlineSettings = true;
			// Serving a bare config element at the same path gives settings with no version; that
			// check ends with Unknown through the status callback, not a failure.
			Assert.Equal(UpdateStatus.UpdateRequired, CheckVersions("version=\"2.0.0\" min_version=\"2.0.0\""));
			Server().Serve("/settings.xml", "<config/>");
			UpdateStatus? status = null;
			cxAppUpdates.CheckForUpdates(s => status = s, null);
			Until(() => status != null);
			Assert.Equal(UpdateStatus.Unknown, status);
		}

		[Fact]
		public void CheckerFiresItsEventsAndKeepsToItsInterval()
		{
			List<string> fired = new List<string>();
			AppUpdateChecker checker = new GameObject("Updates").AddComponent<AppUpdateChecker>();
			// With checkOnStart off only the explicit calls below fire events; the interval of 3
			// is passed later by Host.Wait(4).
			checker.checkOnStart = false;
			checker.checkInterval = 3;
			checker.OnCheck = Event(fired, "check");
			checker.OnCompleted = Event(fired, "completed");
			checker.OnUpToDate = Event(fired, "up to date");
			checker.OnUpdateAvailable = Event(fired, "available");
			checker.OnUpdateRequired = Event(fired, "required");
			checker.OnFailed = Event(fired, "failed");
			// settings.xml is not served yet, so the first check fails.
			CxApi.Settings.BuildProfile.onlineSettingsURL = Server().url + "settings.xml";

			// nothing served yet; a failure starts no interval
			checker.CheckForUpdates(true);
			// Exactly check then failed: a failure fires neither completed nor a status event.
			Until(() => fired.Count == 2);
			Assert.Equal("check failed", string.Join(" ", fired));

			// a success does: within it the last status is replayed without asking the server
			CheckVersions("version=\"1.0.0\"");
			fired.Clear();
			// This check reaches the server with version 1.0.0, fires check, completed and up to
			// date, and starts the interval.
			checker.CheckForUpdates();
			Until(() => fired.Count == 3);
			// The request count is taken before the file is withdrawn; the next call reports up to
			// date at once, without Until, and the count stays equal, so the stored status was
			// replayed.
			int requests = Server().requests;
			Server().Serve("/settings.xml", null);
			checker.CheckForUpdates();
			Assert.Equal("check completed up to date check completed up to date", string.Join(" ", fired));
			Assert.Equal(requests, Server().requests);

			// past the interval it asks again
			fired.Clear();
			// Four seconds pass the interval of 3, so the next call asks the server, which no
			// longer serves the file, and fails.
			Host.Wait(4);
			checker.CheckForUpdates();
			Until(() => fired.Count == 2);
			Assert.Equal("check failed", string.Join(" ", fired));
		}

		/// <summary>
		/// Starts a check with only a failure callback and polls until the message arrives.
		/// </summary>
		string Failure()
		{
			string failure = null;
			cxAppUpdates.CheckForUpdates(null, f => failure = f);
			Until(() => failure != null);
			return failure;
		}

		/// <summary>
		/// The single listener appends name, so the order of fired events can be compared as one
		/// joined string.
		/// </summary>
		static UnityEvent Event(List<string> fired, string name)
		{
			UnityEvent e = new UnityEvent();
			e.AddListener(() => fired.Add(name));
			return e;
		}
	}

	/// <summary>
	/// An HTTP server on 127.0.0.1 and a free port: answers what it serves (404 otherwise) and counts the requests.
	/// </summary>
	public sealed class LocalServer : IDisposable
	{
		public readonly string url;
		public int requests;
		readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
		readonly HttpListener _listener = new HttpListener();

		public LocalServer()
		{
			// Binding port 0 lets the OS choose a free port; the probe is stopped so that
			// HttpListener can listen on that port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			_listener.Prefixes.Add(url);
			_listener.Start();
			// Only one BeginGetContext is pending at a time; Answer queues the next one before
			// handling the current request.
			_listener.BeginGetContext(Answer, null);
		}

		/// <summary>
		/// Serves the text at the path; null stops serving it.
		/// </summary>
		public void Serve(string path, string text)
		{
			// Locked because Answer reads the table on the listener's callback thread; a null
			// entry is kept and answered with 404, like an unknown path.
			lock (_files) _files[path] = text == null ? null : Encoding.UTF8.GetBytes(text);
		}

		void Answer(IAsyncResult ar)
		{
			HttpListenerContext c;
			try
			{
				// After Dispose closes the listener, EndGetContext throws; the catch returns
				// without queuing another context, which ends the loop.
				c = _listener.EndGetContext(ar);
				_listener.BeginGetContext(Answer, null);
			}
			catch (Exception)
			{
				return;
			}
			// Interlocked because the test thread reads requests; every request is counted, 404s
			// included.
			Interlocked.Increment(ref requests);
			byte[] body;
			// Matching uses AbsolutePath, so a query string does not change which entry answers.
			lock (_files) _files.TryGetValue(c.Request.Url.AbsolutePath, out body);
			// A served body is written with the default status of 200.
			if (body == null) c.Response.StatusCode = 404;
			else c.Response.OutputStream.Write(body, 0, body.Length);
			c.Response.Close();
		}

		public void Dispose()
		{
			_listener.Close();
		}
	}
}
