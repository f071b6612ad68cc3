using System;
using System.IO;
using UnityEngine;

namespace Orion.Tests
{
	/// <summary>
	/// Base of every test: a fresh engine world with its own temporary persistentDataPath.
	/// </summary>
	public abstract class HostTest : IDisposable
	{
		protected readonly string dataPath = Directory.CreateTempSubdirectory("orion-test").FullName;

		protected HostTest()
		{
			Host.Reset(dataPath);
		}

		public virtual void Dispose()
		{
			Host.Reset(dataPath);
			Directory.Delete(dataPath, true);
		}
	}
}
