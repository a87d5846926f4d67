/*
 * Plays quiz matches between two simulated devices and checks that both devices end up in the same
 * room, scene, question, health and result state. A static constructor starts the question server
 * once, serving a JSON question file at the shared server URL. Each test gets two fresh devices
 * and an emptied room list, then advances both devices together in fixed steps of game time. Until
 * polls a condition frame by frame and asserts it at the end, so every wait has a time limit.
 * Parallel runs are turned off, and the tests change the static room list and server URL.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Two devices built as the example builds them, run with a fixed frame step.</summary>
public class GameTests {
    /// <summary>
    /// Each frame is 0.05 s of game time, so a 15 s limit allows about 300 frames and Run(2) runs
    /// 40.
    /// </summary>
    const float step = 0.05f;

    readonly Device alice = Program.Build("Game", "Alice");
    readonly Device bob = Program.Build("Game", "Bob");
    readonly GameManager aliceGame;
    readonly GameManager bobGame;

    static GameTests() {
        QuestionServer.Start(Constants.serverURL, Path.Combine(AppContext.BaseDirectory, "test-questions.json"));
    }

    public GameTests() {
        // The room list is static, so emptying it keeps a room left by an earlier test from being
        // joined.
        PhotonCloud.rooms.Clear();
        // The lookup goes through each device's Run so it finds that device's own manager.
        aliceGame = alice.Run(UnityEngine.Object.FindObjectOfType<GameManager>);
        bobGame = bob.Run(UnityEngine.Object.FindObjectOfType<GameManager>);
    }

    void Frame() {
        Program.Step(new[] { alice, bob }, step);
        // Pausing for a millisecond each frame gives other threads time to run between frames.
        Thread.Sleep(1);
    }

    /// <summary>Runs frames until done holds, failing past the limit in seconds of game time.</summary>
    void Until(Func<bool> done, float seconds) {
        // done is checked before each frame. With seconds = 1 the loop runs at most about 20
        // frames.
        for (float t = 0; t < seconds && !done(); t += step) {
            Frame();
        }
        // The check repeats after the loop, so running out of time fails the test.
        Assert.True(done());
    }

    void Run(float seconds) {
        for (float t = 0; t < seconds; t += step) {
            Frame();
        }
    }

    void StartMatch() {
        // The generous limit covers connecting, fetching questions and matchmaking on both
        // devices.
        Until(() => aliceGame.gameBg.activeSelf && bobGame.gameBg.activeSelf, 300);
    }

    static string Shown(GameObject obj) => obj.GetComponent<Text>().text;

    void OnBothDevices(string question) => Until(() => Shown(aliceGame.question) == question && Shown(bobGame.question) == question, 15);

    [Fact]
    public void TwoPlayersMeetInOneRoomAndGetTheSameFirstQuestion() {
        StartMatch();

        var room = alice.Run(() => PhotonNetwork.room);
        Assert.Same(room, bob.Run(() => PhotonNetwork.room));
        Assert.Equal(2, room.playerCount);
        // Exactly one of the two devices is the master client.
        Assert.NotEqual(alice.Run(() => PhotonNetwork.isMasterClient), bob.Run(() => PhotonNetwork.isMasterClient));
        Assert.Equal("Bob", Shown(aliceGame.player2Name));
        Assert.Equal("Alice", Shown(bobGame.search.enemyName));
        Assert.Equal("Q1", Shown(aliceGame.question));
        Assert.Equal("Q1", Shown(bobGame.question));
        Assert.False(aliceGame.answer3Button.activeSelf);
        Assert.False(bobGame.answer4Button.activeSelf);
    }

    [Fact]
    public void OnlyAPauseLeavesTheRoomForTheMenu() {
        StartMatch();
        // Bob's resume keeps him in the game, so only Alice's pause should take a device to the
        // menu.
        Program.Tap(bob, "resume");
        Program.Tap(alice, "pause");
        Run(0.2f);

        Assert.Equal("Menu", alice.scene);
        Assert.Equal("Game", bob.scene);
        Assert.Null(alice.Run(() => PhotonNetwork.room));
        Assert.Equal(1, bob.Run(() => PhotonNetwork.room).playerCount);
    }

    [Fact]
    public void TheHintsBackButtonGoesToTheMenu() {
        var ann = Program.Build("Hints", "Ann");
        Program.Step(new[] { ann }, step);
        Assert.Equal("Hints", ann.scene);

        Program.Tap(ann, "back");
        Program.Step(new[] { ann }, step);
        Assert.Equal("Menu", ann.scene);
    }

    [Fact]
    public void AFailedQuestionFetchMakesNoRoom() {
        var url = Constants.serverURL;
        // Adding a path segment makes the question fetch fail. The finally block restores the
        // shared URL for later tests.
        Constants.serverURL = url + "missing/";
        try {
            var carol = Program.Build("Game", "Carol");
            // 400 frames with a 2 ms pause each give the failed fetch time to complete before the
            // checks.
            for (var i = 0; i < 400; i++) {
                Program.Step(new[] { carol }, step);
                Thread.Sleep(2);
            }
            Assert.True(carol.Run(() => PhotonNetwork.insideLobby));
            Assert.Empty(PhotonCloud.rooms);
        }
        finally {
            Constants.serverURL = url;
        }
    }

    [Fact]
    public void ARightAndAWrongAnswerHurtTheRightPlayersOnBothDevices() {
        StartMatch();
        Program.Tap(bob, "2");
        Until(() => Shown(bobGame.gameStatus) == "Вы нанесли 10 урона себе", 1);
        Program.Tap(alice, "1");
        // Alice's second tap changes nothing: her own health stays at 1.0 below.
        Program.Tap(alice, "2");
        Until(() => Shown(aliceGame.gameStatus) == "Вы нанесли 10 противнику", 1);

        OnBothDevices("Q2");
        Run(2);
        Assert.Equal(string.Empty, Shown(aliceGame.gameStatus));
        Assert.Equal(string.Empty, Shown(bobGame.gameStatus));
        // Bob's own wrong answer and Alice's right answer each take 0.1, which leaves him at 0.8.
        // He is p2 on Alice's device and p1 on his own.
        Assert.Equal(1.0f, aliceGame.p1Hp, 3);
        Assert.Equal(0.8f, aliceGame.p2Hp, 3);
        Assert.Equal(0.8f, bobGame.p1Hp, 3);
        Assert.Equal(1.0f, bobGame.p2Hp, 3);
    }

    [Fact]
    public void UnansweredRoundsTimeOutAndAnEarlyMoveLandsOnItsQuestion() {
        StartMatch();
        Run(9.5f);
        Assert.Equal("Q1", Shown(aliceGame.question));
        OnBothDevices("Q2");

        // Bob answers and moves on to Q3 while Alice is still on Q2, so his tap of 4 comes in
        // early.
        Program.Tap(bob, "2");
        Until(() => Shown(bobGame.question) == "Q3", 13);
        Assert.Equal("Q2", Shown(aliceGame.question));
        Program.Tap(bob, "4");
        OnBothDevices("Q3");
        Run(2);

        // Answers are stored from zero: a tap of 4 on the third question is stored as 3 at index
        // 2.
        Assert.Equal(3, aliceGame.enemyAnswers[2]);
        Assert.Equal(0.8f, aliceGame.p1Hp, 3);
        Assert.Equal(0.8f, bobGame.p2Hp, 3);
    }

    [Fact]
    public void TheResultScreenCountsRightAndWrongAnswersAlike() {
        StartMatch();
        Program.Tap(alice, "1");
        Program.Tap(bob, "2");
        OnBothDevices("Q2");
        Program.Tap(alice, "2");
        Program.Tap(bob, "2");
        OnBothDevices("Q3");
        Program.Tap(alice, "1");
        // Bob leaves Q3 unanswered, and the result screen counts it as his second wrong answer.
        Until(() => aliceGame.resultBg.activeSelf && bobGame.resultBg.activeSelf, 15);
        Run(1);

        foreach (var game in new[] { aliceGame, bobGame }) {
            Assert.Equal("Alice", Shown(game.resultWinnerName));
            Assert.Equal("2", Shown(game.resultWinnerCorrect));
            Assert.Equal("1", Shown(game.resultWinnerWrong));
            Assert.Equal("Bob", Shown(game.resultLooserName));
            Assert.Equal("1", Shown(game.resultLooserCorrect));
            Assert.Equal("2", Shown(game.resultLooserWrong));
        }
        Assert.Empty(PhotonCloud.rooms);
    }

    [Fact]
    public void AnOutOfRangeMoveFromTheOtherDeviceCountsAsWrong() {
        StartMatch();
        var bobPlayer = bob.Run(() => PhotonNetwork.player);
        var aliceCore = alice.Run(UnityEngine.Object.FindObjectOfType<QuizNetworkCore>);
        alice.Run(() => {
            // Bob is given as the sender so Alice's core treats 7 as the opponent's move. The move
            // costs him 0.1, the same as a wrong answer.
            aliceCore.ReceiveTurn(0, 7, new PhotonMessageInfo { sender = bobPlayer });
            // Run is given a function with a result, so this lambda returns a placeholder 0.
            return 0;
        });
        Run(2);

        Assert.Equal(0.9f, aliceGame.p2Hp, 3);
        Assert.Equal(1.0f, aliceGame.p1Hp, 3);
    }
}
