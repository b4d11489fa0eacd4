using System;
using System.IO;
using UnityEngine;

// Each test on a freshly reset engine with a data folder of its own (GAME_DATA_PATH); after it the engine is reset again.
public abstract class EngineTest : IDisposable
{
	protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "engine-tests-" + Guid.NewGuid().ToString("N"));

	protected EngineTest()
	{
		Directory.CreateDirectory(dataPath);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
		EngineLoop.Reset();
	}

	public virtual void Dispose()
	{
		EngineLoop.Reset();
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
	}
}
