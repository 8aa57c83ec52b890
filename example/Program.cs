/*
 * Runs one headless session. It builds the scene, plays frames until a level is under way and
 * prints it. It then hides the start menu and sends the player the finish's trigger message, as
 * physics would. Last, it plays again and prints the new state and the saved PlayerPrefs values.
 * Print lists the HUD and menu texts, each active wall (a section by its turn about y, any other
 * by position), the finish, and every active collider under the obstacle and wall holders.
 */
using System;
using System.Linq;
using UnityEngine;

// Does the engine's part: loads the scene, runs its frames and delivers the player's input.
Scene scene = new Scene();
scene.RunUntilPlaying();
Print(scene);
// The start menu's button.
scene.menu.HideStartMenu();
// Fifty frames is one second at the stub's fixed 0.02 s step.
Engine.RunFrames(50);
// The physics engine reports the player's contact with the finish.
scene.player.gameObject.SendMessage("OnTriggerEnter", scene.game.finishTrans.GetComponent<Collider>());
scene.RunUntilPlaying();
Print(scene);
Console.WriteLine($"Saved: level {PlayerPrefs.GetInt("MaxPassedLevel")}, total score {PlayerPrefs.GetInt("GlobalScore")}");

static void Print(Scene scene)
{
    Console.WriteLine($"{scene.menu.hudLevel.text}, {scene.game.GameState}. Start menu: {scene.menu.totalScore.text.Replace('\n', ' ')}, level {scene.menu.curLevel.text}");
    foreach (WallController wall in scene.walls.GetComponentsInChildren<WallController>())
    {
        Console.WriteLine(wall.gameObject.name == "Section"
            ? $"  Section turned to {wall.transform.localRotation.eulerAngles.y:F0} degrees"
            : $"  {wall.gameObject.name} at {wall.transform.localPosition}");
    }
    Console.WriteLine($"  Finish at {scene.game.finishTrans.localPosition}, progress bar max {scene.menu.hudLevelProgress.maxValue}");
    foreach (Collider obstacle in scene.obstacles.GetComponentsInChildren<Collider>().Concat(scene.walls.GetComponentsInChildren<Collider>()))
    {
        Console.WriteLine($"  {obstacle.gameObject.name} at {obstacle.transform.position}{(obstacle.transform.parent == scene.obstacles ? "" : " in a section")}");
    }
}
