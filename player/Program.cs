using System;

/// <summary>The start: builds the game's scenes, runs frames and delivers input.</summary>
public static class Program {
  public static int Main(string[] args) {
    Console.WriteLine("player: the game's scenes are not in the build yet.");
    return 0;
  }
}
