/*
 * Carries a two-player match's turns over Photon. When the room first holds two players, it names
 * the opponent and starts the game. The game then calls StartTurn for each turn and MakeTurn with
 * the local answer. MakeTurn broadcasts the answer by RPC, and ReceiveTurn on both devices files
 * each move under its turn number. A turn ends when both moves are applied or when the timer in
 * Update runs out, and the game is told in either case.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuizNetworkCore: Photon.PunBehaviour {
    public GameManager game;

    bool matchStarted = false;

    /// <summary>
    /// Starts at -1 so that the first StartTurn makes it 0, the first index into userAnswers and
    /// enemyAnswers.
    /// </summary>
    int turn = -1;
    bool turnOver = true;
    bool moveSent = false;
    int moves = 0;

    float roundTime = 10.0f;
    float timeLeft = 10.0f;

    // Moves for a turn this device has not started yet, applied when StartTurn starts it.
    List<int[]> earlyMoves = new List<int[]>();

    public override void OnJoinedRoom() {
        checkMatchStart();
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
        checkMatchStart();
    }

    void checkMatchStart() {
        // When the second player arrives, both devices get here: the joiner through OnJoinedRoom
        // and the other through OnPhotonPlayerConnected.
        if (matchStarted || PhotonNetwork.room == null || PhotonNetwork.room.playerCount != 2) {
            return;
        }

        matchStarted = true;
        game.enemyName = PhotonNetwork.otherPlayers[0].NickName;
        game.startTheGame();
    }

    public void StartTurn() {
        if (game.gameFinished) {
            return;
        }

        turn++;
        turnOver = false;
        moveSent = false;
        moves = 0;
        timeLeft = roundTime;

        // Example: a move for turn 3 that came while this device was still on turn 2 waited in
        // earlyMoves and is applied now.
        foreach (var move in earlyMoves.FindAll(m => m[0] == turn)) {
            applyMove(move[2] == 1, move[1]);
        }
        earlyMoves.RemoveAll(m => m[0] <= turn);
    }

    public void MakeTurn(int button) {
        if (game.gameFinished) {
            return;
        }

        moveSent = true;
        photonView.RPC("ReceiveTurn", PhotonTargets.All, turn, button);
    }

    [PunRPC]
    public void ReceiveTurn(int moveTurn, int button, PhotonMessageInfo info) {
        if (game.gameFinished) {
            return;
        }

        bool isMe = info.sender.IsLocal;

        if (moveTurn > turn) {
            earlyMoves.Add(new int[] { moveTurn, button, isMe ? 1 : 0 });
        }
        else if (moveTurn < turn || turnOver) {
            recordMove(isMe, moveTurn, button);
        }
        else {
            applyMove(isMe, button);
        }
    }

    void recordMove(bool isMe, int moveTurn, int button) {
        if (isMe) {
            game.userAnswers[moveTurn] = button;
        }
        else {
            game.enemyAnswers[moveTurn] = button;
        }
    }

    void applyMove(bool isMe, int button) {
        recordMove(isMe, turn, button);
        game.checkTurn(isMe, button);

        moves++;
        if (moves == 2) {
            turnOver = true;
            game.checkNextWithDelay();
        }
    }

    void Update() {
        if (game.gameFinished || turnOver) {
            return;
        }

        timeLeft -= Time.deltaTime;
        if (timeLeft > 0) {
            return;
        }

        // The round ran out before both moved: with no move of its own the device takes the empty
        // branch of checkAnswer, which moves on by itself.
        turnOver = true;
        if (!moveSent) {
            game.checkAnswer();
        }
        else {
            game.checkNextWithDelay();
        }
    }
}
