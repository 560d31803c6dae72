using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BattleTests
{
	[Fact]
	public void Probe()
	{
		StreamWriter w = new StreamWriter("/tmp/tbattle/probe/log.txt") { AutoFlush = true };
		TextWriter o = Console.Out, e = Console.Error;
		Console.SetOut(w); Console.SetError(w);
		try
		{
			World.LogIn();
			Console.WriteLine("PROBE stamina keys: " + string.Join(",", BlitzHelper.currentUser.m_stamina.Keys));
			List<Character> heroes = new List<Character>();
			int id = 1000;
			foreach (int classID in new[] { 1, 2, 3, 4 })
			{
				Character c = Character.FromCharacter(GSCharacter.ByClassID(classID), 0, 1, ++id);
				BlitzHelper.currentUser.units[id] = c;
				heroes.Add(c);
			}
			BattleStart.StartBattle(1, heroes, GameMode.Story);
			bool over = World.Until(() => BattleManager.IsBattleOver(), 20000);
			Console.WriteLine("PROBE over=" + over + " win=" + BattleManager.DidPlayerWin() + " frame=" + Time.frameCount);
		}
		finally { Console.SetOut(o); Console.SetError(e); w.Close(); }
	}
}
