// Starts the game in the Unity stand-in and runs it for the given number of seconds of game time (10
// by default), printing the board's ids once a second, bottom row first.
using System.Globalization;
using UnityEngine;

float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 10;
var scene = new ExampleScene().Build();
for (int second = 0; second <= seconds; second++)
{
	if (second > 0) SceneLoop.Run(1);
	Debug.Log($"t = {second} s");
	BlockMatrixDebugger.DebugMyBlockMatrix(scene.Ids(), scene.Grid.gridDimensions);
}
