// The host's part: what the Unity player and the phones do. It builds one device per name on the
// scene named first, runs their frames in real time and reads typed taps:
//   dotnet run -- Game Alice Bob     then  Alice 1..4 | Alice back | Alice pause | Alice resume
//   dotnet run -- Hints Ann          then  Ann back
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Program {
    static readonly string[] hidden = { "gameBg", "resultBg", "fireball1", "fireball2", "playerFireball", "enemyFireball", "playerWrong", "enemyWrong", "damageOverlay" };

    public static void Main(string[] args) {
        if (args.Length < 2 || (args[0] != "Game" && args[0] != "Hints")) {
            Console.WriteLine("usage: dotnet run -- Game NAME NAME | dotnet run -- Hints NAME");
            return;
        }
        if (args[0] == "Game") {
            QuestionServer.Start(Constants.serverURL, Path.Combine(AppContext.BaseDirectory, "questions.json"));
        }
        var devices = args.Skip(1).Select(name => Build(args[0], name)).ToList();

        var lines = new ConcurrentQueue<string>();
        new System.Threading.Thread(() => {
            string line;
            while ((line = Console.ReadLine()) != null) {
                lines.Enqueue(line);
            }
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        var last = clock.Elapsed.TotalSeconds;
        while (devices.Any(d => d.scene != "Menu")) {
            while (lines.TryDequeue(out var line)) {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var device = devices.FirstOrDefault(d => words.Length == 2 && d.name == words[0]);
                if (device == null || !Tap(device, words[1])) {
                    Console.WriteLine("type NAME 1..4, NAME back, NAME pause or NAME resume");
                }
            }
            System.Threading.Thread.Sleep(16);
            var now = clock.Elapsed.TotalSeconds;
            Step(devices, (float)(now - last));
            last = now;
        }
    }

    /// <summary>One device on the scene, its objects built and wired as the scene holds them.</summary>
    public static Device Build(string scene, string name) {
        var device = new Device(name, scene);
        device.Run(() => {
            var root = new GameObject(scene);
            var behaviours = scene == "Game"
                ? new MonoBehaviour[] { root.AddComponent<GameManager>(), root.AddComponent<QuizNetworkCore>(), root.AddComponent<SearchManager>(), root.AddComponent<PhotonView>() }
                : new MonoBehaviour[] { root.AddComponent<HintsManager>() };
            root.GetComponent<PhotonView>()?.viewID = 1;
            foreach (var b in behaviours) {
                foreach (var field in b.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)) {
                    if (field.FieldType == typeof(GameObject)) {
                        field.SetValue(b, UiObject(field.Name));
                    }
                    else if (field.FieldType == typeof(GameObject[])) {
                        field.SetValue(b, Enumerable.Range(0, 10).Select(i => UiObject(field.Name + "[" + i + "]")).ToArray());
                    }
                    else if (typeof(MonoBehaviour).IsAssignableFrom(field.FieldType)) {
                        field.SetValue(b, behaviours.FirstOrDefault(field.FieldType.IsInstanceOfType));
                    }
                }
            }
            return 0;
        });
        return device;
    }

    static GameObject UiObject(string name) {
        var obj = new GameObject(name);
        obj.AddComponent<Text>();
        obj.AddComponent<Image>();
        obj.AddComponent<Button>();
        obj.AddComponent<RectTransform>();
        obj.AddComponent<Animator>();
        obj.SetActive(!hidden.Contains(name));
        return obj;
    }

    /// <summary>Runs one frame of each device, as its player is logged in.</summary>
    public static void Step(IEnumerable<Device> devices, float deltaTime) {
        foreach (var device in devices) {
            GlobalData.username = device.name;
            device.Frame(deltaTime);
        }
    }

    /// <summary>A typed tap, handed to the device for its next frame: 1..4, back, pause or resume.</summary>
    public static bool Tap(Device device, string what) {
        if (what == "pause" || what == "resume") {
            device.Post(() => device.Send("OnApplicationPause", what == "pause"));
        }
        else if (what == "back") {
            device.Post(() => device.Send("backToMenu"));
        }
        else if (what.Length == 1 && what[0] >= '1' && what[0] <= '4') {
            device.Post(() => {
                var game = UnityEngine.Object.FindObjectOfType<GameManager>();
                var button = game == null ? null : (GameObject)typeof(GameManager).GetField("answer" + what + "Button").GetValue(game);
                // A Unity Button takes a tap only where it is shown and enabled.
                if (button != null && game.gameBg.activeSelf && button.activeSelf && button.GetComponent<Button>().enabled) {
                    game.handleAnswer(what[0] - '1');
                }
            });
        }
        else {
            return false;
        }
        return true;
    }
}
