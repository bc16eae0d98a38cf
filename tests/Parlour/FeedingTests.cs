using System;
using UnityEngine;
using Xunit;
public class ProbeI8b {
	[Fact]
	public void Probe() {
		TaskScene.Build();
		Application.RegisterLogCallback((m, st, t) => { if (t != LogType.Log) Console.WriteLine(t + ": " + m + "\n" + st); });
		TaskScene.Session("Rabbit", false, "Accessories");
		Console.WriteLine(TaskScene.Flow.CurrentLocation + " " + TaskScene.Book.currGame);
	}
}
