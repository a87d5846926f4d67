/*
 * Runs one two-player quiz duel over Photon. It connects, downloads the question set, then finds
 * or creates a two-seat room, where the master publishes the raw questions JSON as a room property
 * that both clients later parse in prepareGame. For each question, loadQuestion fills the UI and
 * starts a turn through network, and handleAnswer sends the local choice. checkTurn, told whose
 * answer it is and which index was picked, plays fireball or self-damage animations; each hit
 * takes 0.1 from a health value in the 0–1 range. checkNext moves on or finishes, and handleFinish
 * tallies the answers, shows the result screen and leaves the room.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class GameManager: Photon.PunBehaviour {
    /// <summary>
    /// Per-question result dots for the local player, indexed by question index and recoloured by
    /// checkCorrectUI; needs at least one element per question.
    /// </summary>
    public GameObject[] answers1;
    /// <summary>
    /// Per-question result dots for the opponent, used the same way as answers1.
    /// </summary>
    public GameObject[] answers2;

    public GameObject player1hp;
    public GameObject player2hp;

    public GameObject playerFireball;
    public GameObject enemyFireball;

    public GameObject playerWrong;
    public GameObject enemyWrong;

    public GameObject fireball1;
    public GameObject fireball2;

    public GameObject player1Name;
    public GameObject player2Name;

    public GameObject player1Avatar;
    public GameObject player2Avatar;

    public GameObject question;

    public GameObject answer1;
    public GameObject answer2;
    public GameObject answer3;
    public GameObject answer4;

    public GameObject answer1Button;
    public GameObject answer2Button;
    public GameObject answer3Button;
    public GameObject answer4Button;

    public GameObject progressBar;
    public GameObject damageOverlay;
    public GameObject gameStatus;
    public SearchManager search;

    public GameObject resultBg;
    public GameObject resultWinnerName;
    public GameObject resultWinnerAvatar;
    public GameObject resultWinnerCorrect;
    public GameObject resultWinnerWrong;
    public GameObject resultLooserName;
    public GameObject resultLooserAvatar;
    public GameObject resultLooserCorrect;
    public GameObject resultLooserWrong;

    public GameObject gameBg;

    /// <summary>
    /// Filled by prepareGame from the room's questions property; cQuestion indexes into it.
    /// </summary>
    List<QuestionModel> questions;
    /// <summary>
    /// Maps question index to the answer index chosen, read by handleFinish and checkCorrectUI to
    /// tell a correct pick by matching against the answer whose isCorrect is 1.
    /// </summary>
    public Dictionary<int,int> userAnswers;
    public Dictionary<int,int> enemyAnswers;

    /// <summary>
    /// Index of the question on screen; questionsCount in handleFinish is this plus one.
    /// </summary>
    int cQuestion = 0;
    /// <summary>
    /// Counts correct local answers judged in checkAnswer.
    /// </summary>
    int score = 0;
    public QuizNetworkCore network;
    /// <summary>
    /// Holds the raw server response under the "questions" key, and is what the master publishes in
    /// OnJoinedRoom.
    /// </summary>
    Hashtable questionsData;
    /// <summary>
    /// Starts true so Update runs no timer until prepareGame clears it; handleFinish sets it again.
    /// </summary>
    public bool gameFinished = true;
    public string enemyName;
    public string userName;
    /// <summary>
    /// Index of the button last pressed, which checkAnswer uses to look up correctness.
    /// </summary>
    int lastBtnId = -1;
    /// <summary>
    /// Button chosen this round; reset to null per question, so checkAnswer treats null as no
    /// answer.
    /// </summary>
    GameObject buttonToHandle;

    float roundTime = 10.0f;
    float timeLeft = 10.0f;

    /// <summary>
    /// Set only when checkTurn receives the opponent's turn; the blink coroutines read it to decide
    /// whether to show the waiting message.
    /// </summary>
    bool enemyAnswered = false;

    /// <summary>
    /// Local and opponent health, used directly as health bar fill amounts; each hit subtracts 0.1.
    /// </summary>
    public float p1Hp = 1.0f;
    public float p2Hp = 1.0f;

    /// <summary>
    /// Fires on both pause and resume (and once at start with false); only a pause sends the player
    /// back to the menu.
    /// </summary>
    void OnApplicationPause(bool pauseStatus) {
        if (pauseStatus) {
            forceQuit(false);
        }
    }

    void Start() {
        authPhoton();
    }

    void OnDestroy() {
        leaveTheRoom();
    }

    /// <summary>
    /// The half-second wait before leaving gives the result screen and the room closing in
    /// handleFinish time to take effect.
    /// </summary>
    IEnumerator safeLeave() {
        yield return new WaitForSeconds(0.5f);
        leaveTheRoom();
    }

    public void leaveTheRoom() {
        // Only the master removes all networked objects before every client leaves.
        if (PhotonNetwork.isMasterClient) {
            PhotonNetwork.DestroyAll();
        }

        PhotonNetwork.LeaveRoom(true);
    }

    public void startTheGame() {
        StartCoroutine(showEnemy());
    }

    /// <summary>
    /// Shows both names and the opponent reveal, waits five seconds, then resets the timer and
    /// builds the game from the room data.
    /// </summary>
    IEnumerator showEnemy() {
        player1Name.GetComponent<Text>().text = GlobalData.username;
        player2Name.GetComponent<Text>().text = enemyName;

        search.showEnemy(enemyName);

        yield return new WaitForSeconds(5.0f);

        roundTime = 10.0f;
        timeLeft = 10.0f;

        prepareGame();
    }

    /// <summary>
    /// Downloads the question set, keeps the raw text for the room property, then starts
    /// matchmaking; on error it waits one second and starts itself again, with no retry limit.
    /// </summary>
    IEnumerator getQuestions() {
        string url = Constants.serverURL + "getQuestions";
        WWW www = new WWW(url);
        yield return www;

        if (www.error == null) {
            var N = JSON.Parse(www.text);
       
            questionsData = new Hashtable(){ {"questions",www.text } };

            // Matchmaking starts only after the questions arrive, because the master needs
            // questionsData ready when it enters the room. A failed request is tried again.
            FindRoom(); 
        }
        else {
            Debug.Log("Questions request failed: " + www.error);
            yield return new WaitForSeconds(1.0f);
            StartCoroutine(getQuestions());
        }
    }

    /// <summary>
    /// Reads the questions JSON from the room property, so the master must have set it first. Each
    /// item needs id, text and an answers array whose entries carry id, text and isCorrect, where 1
    /// marks the right answer. Then it resets index, score, health and answer maps and shows the
    /// first question.
    /// </summary>
    public void prepareGame() {
        JSONNode node = JSON.Parse((string)PhotonNetwork.room.customProperties["questions"]);
        JSONArray array = node.AsArray;

        questions = new List<QuestionModel>();
        for (var i = 0; i < array.Count; i++) {
            JSONNode item = array[i];
            QuestionModel question = new QuestionModel();
            question.id = item["id"];
            question.question = item["text"];
            question.answers = new List<AnswerModel>();

            JSONArray answers = item["answers"].AsArray;
            for (var j = 0; j < answers.Count; j++) {
                JSONNode answer = answers[j];
                AnswerModel answerModel = new AnswerModel();
                answerModel.id = answer["id"];
                answerModel.text = answer["text"];
                answerModel.isCorrect = answer["isCorrect"].AsInt;

                question.answers.Add(answerModel);
            }

            questions.Add(question);
        }

        cQuestion = 0;
        score = 0;
        p1Hp = 1.0f;
        p2Hp = 1.0f;

        userAnswers = new Dictionary<int, int>();
        enemyAnswers = new Dictionary<int, int>();

        gameFinished = false;
        gameBg.SetActive(true);
        loadQuestion();
    }

    /// <summary>
    /// Shows question cQuestion and reopens input. Answers 0 and 1 are read without a count check,
    /// so each question needs at least two answers; answers 3 and 4 are optional and hide their
    /// button too, while an empty first or second answer hides only its label.
    /// </summary>
    public void loadQuestion() {
        // Named stops only end coroutines started by the same string name, as checkTurn and
        // checkAnswer start them.
        StopCoroutine("handleEmpty");
        StopCoroutine("handleCorrect");
        StopCoroutine("handleIncorrect");
        gameStatus.GetComponent<Text>().text = string.Empty;

        // The bar restarts empty; Update then fills it as the round timer runs down.
        progressBar.GetComponent<Image>().fillAmount = 0;

        // Recolours the dots for questions before cQuestion before the new one is drawn.
        checkCorrectUI();
        
        buttonToHandle = null;

        var q = questions[cQuestion];
        question.GetComponent<Text>().text = q.question;

        if (q.answers[0].text.Length > 0) {
            answer1.SetActive(true);
            answer1.GetComponent<Text>().text = q.answers[0].text;
        }
        else {
            answer1.SetActive(false);
        }

        if (q.answers[1].text.Length > 0) {
            answer2.SetActive(true);
            answer2.GetComponent<Text>().text = q.answers[1].text;
        }
        else {
            answer2.SetActive(false);
        }

        if (q.answers.Count >= 3 && q.answers[2].text.Length > 0) {
            answer3.SetActive(true);
            answer3Button.SetActive(true);
            answer3.GetComponent<Text>().text = q.answers[2].text;
        }
        else {
            answer3.SetActive(false);
            answer3Button.SetActive(false);
        }

        if (q.answers.Count >= 4 && q.answers[3].text.Length > 0) {
            answer4.SetActive(true);
            answer4Button.SetActive(true);
            answer4.GetComponent<Text>().text = q.answers[3].text;
        }
        else {
            answer4.SetActive(false);
            answer4Button.SetActive(false);
        }

        // Re-enables buttons that handleAnswer or handleEmpty disabled in the previous round.
        answer1Button.GetComponent<Button>().enabled = true;
        answer2Button.GetComponent<Button>().enabled = true;
        answer3Button.GetComponent<Button>().enabled = true;
        answer4Button.GetComponent<Button>().enabled = true;

        answer1Button.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/b_answer");
        answer2Button.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/b_answer");
        answer3Button.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/b_answer");
        answer4Button.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/b_answer");

        // Restarts the countdown before the turn is started over the network.
        timeLeft = roundTime;

        enemyAnswered = false;

        network.StartTurn();
    }

    void Update() {
        // The guard stops once timeLeft goes below zero, so the bar freezes near full until
        // loadQuestion resets it.
        if (timeLeft >= 0 && !gameFinished) {
            timeLeft -= Time.deltaTime;

            // This works out to 1 - timeLeft / roundTime. Example with roundTime 10 and timeLeft
            // 2.5: 2.5 / 0.1 = 25, 25 / 100 = 0.25, fill = 0.75.
            progressBar.GetComponent<Image>().fillAmount = 1f - (timeLeft / (roundTime * 0.01f)) / 100;
        }
    }

    /// <summary>
    /// Judges the local choice that handleAnswer stored. A correct pick raises score and blinks the
    /// button green, a wrong one blinks it red, and no pick disables input and moves on after a
    /// pause.
    /// </summary>
    public void checkAnswer() {
        StopCoroutine("handleEmpty");
        StopCoroutine("handleCorrect");
        StopCoroutine("handleIncorrect");

        if (buttonToHandle != null) {
            buttonToHandle.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/b_answer_good");

            var q = questions[cQuestion];
            // lastBtnId is the index of the pressed button, matching the answer order shown by
            // loadQuestion.
            if (q.answers[lastBtnId].isCorrect == 1) {

                score++;

                StartCoroutine("handleCorrect");

            }
            else {
                StartCoroutine("handleIncorrect");
            }
        }
        else {
            StartCoroutine("handleEmpty");
        }
    }

    /// <summary>
    /// Applies one player's answer. Any index outside the answer list, such as a negative one,
    /// counts as wrong. A local correct answer hits the opponent, and a local wrong one hurts the
    /// local player; the opponent's answers play the mirrored animations.
    /// </summary>
    public void checkTurn(bool isMe, int button) {
        var q = questions[cQuestion];

        // Marking the opponent as answered here keeps the blink coroutines from showing the
        // waiting message afterwards.
        if (!isMe) {
            enemyAnswered = true;
        }

        bool isCorrect = button >= 0 && button < q.answers.Count && q.answers[button].isCorrect == 1;

        if (isCorrect) {
            if (isMe) {
                handleMeCorrect();

                StartCoroutine("handleCorrect");

                gameStatus.GetComponent<Text>().text = "Вы нанесли 10 противнику";
            }
            else {
                handleEnemyCorrect();
            }
        }
        else {
            if (isMe) {
                handleMeWrong();

                StartCoroutine("handleIncorrect");
                gameStatus.GetComponent<Text>().text = "Вы нанесли 10 урона себе";
            }
            else {
                handleEnemyWrong();
            }
        }
    }

    /// <summary>
    /// Handles a press on one of the four answer buttons, with buttonId expected from 0 to 3. It
    /// highlights the choice, disables all four buttons so only one answer goes out per question,
    /// and sends the index over the network.
    /// </summary>
    public void handleAnswer(int buttonId) {

        if (buttonId == 0) {
            buttonToHandle = answer1Button;
        }

        if (buttonId == 1) {
            buttonToHandle = answer2Button;
        }

        if (buttonId == 2) {
            buttonToHandle = answer3Button;
        }

        if (buttonId == 3) {
            buttonToHandle = answer4Button;
        }

        buttonToHandle.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/b_answer_good");

        answer1Button.GetComponent<Button>().enabled = false;
        answer2Button.GetComponent<Button>().enabled = false;
        answer3Button.GetComponent<Button>().enabled = false;
        answer4Button.GetComponent<Button>().enabled = false;

        lastBtnId = buttonId;

        network.MakeTurn(buttonId); 
    }

    /// <summary>
    /// Used when no answer was chosen: input is locked, and after 1.2 s (0.2 × 6) checkNext adds
    /// its own 1.3 s before the next question.
    /// </summary>
    IEnumerator handleEmpty() {
        answer1Button.GetComponent<Button>().enabled = false;
        answer2Button.GetComponent<Button>().enabled = false;
        answer3Button.GetComponent<Button>().enabled = false;
        answer4Button.GetComponent<Button>().enabled = false;

        float delay = 0.2f;

        yield return new WaitForSeconds(delay * 6);

        StartCoroutine(checkNext());
    }

    public void checkNextWithDelay() {
        StartCoroutine(checkNext());
    }

    /// <summary>
    /// After 1.3 s, this moves to the next question only while both health values are above zero
    /// and questions remain. Otherwise it finishes; for example, with five questions, cQuestion 4
    /// finishes.
    /// </summary>
    IEnumerator checkNext() {
        float delay = 1.3f;
        yield return new WaitForSeconds(delay);

        if (p1Hp > 0 && p2Hp > 0) {
            if (cQuestion != questions.Count - 1) {
            
                cQuestion++;
                loadQuestion();

            } else {

                handleFinish();
            
            }
        } else {
            handleFinish();
        }
    }

    /// <summary>
    /// Called after each damage animation, so a duel can end mid-round as soon as either health
    /// reaches zero or below.
    /// </summary>
    public void checkForEnd() {
      if (p1Hp <= 0 || p2Hp <= 0) {
        handleFinish();
      }
    }

    /// <summary>
    /// Blinks the chosen button between the good and normal sprites every 0.2 s, seven sprite
    /// changes over 1.4 s, and ends on the good sprite.
    /// </summary>
    IEnumerator handleCorrect() {
        Image img = buttonToHandle.GetComponent<Image>();
        float delay = 0.2f;

        img.sprite = Resources.Load<Sprite>("UI/b_answer_good");

        yield return new WaitForSeconds(delay);

        img.sprite = Resources.Load<Sprite>("UI/b_answer");

        yield return new WaitForSeconds(delay);

        img.sprite = Resources.Load<Sprite>("UI/b_answer_good");

        yield return new WaitForSeconds(delay);

        img.sprite = Resources.Load<Sprite>("UI/b_answer");

        yield return new WaitForSeconds(delay);

        img.sprite = Resources.Load<Sprite>("UI/b_answer_good");

        yield return new WaitForSeconds(delay);

        img.sprite = Resources.Load<Sprite>("UI/b_answer");

        yield return new WaitForSeconds(delay);

        img.sprite = Resources.Load<Sprite>("UI/b_answer_good");

        yield return new WaitForSeconds(delay);

        // If the opponent has not answered yet, the status line asks the player to wait.
        if (!enemyAnswered) {
            gameStatus.GetComponent<Text>().text = "Ждем ответа соперника";
        }
    }

    /// <summary>
    /// Same blink with the bad sprite, ending on it after 1.2 s, since there is no wait after the
    /// last change.
    /// </summary>
    IEnumerator handleIncorrect() {
        Image img = buttonToHandle.GetComponent<Image>();
        float delay = 0.2f;

        img.sprite = Resources.Load<Sprite>("UI/b_answer_bad");

        yield return new WaitForSeconds(delay);

        img.sprite = Resources.Load<Sprite>("UI/b_answer");

        yield return new WaitForSeconds(delay);

        img.sprite = Resources.Load<Sprite>("UI/b_answer_bad");

        yield return new WaitForSeconds(delay);

        img.sprite = Resources.Load<Sprite>("UI/b_answer");

        yield return new WaitForSeconds(delay);

        img.sprite = Resources.Load<Sprite>("UI/b_answer_bad");

        yield return new WaitForSeconds(delay);

        img.sprite = Resources.Load<Sprite>("UI/b_answer");

        yield return new WaitForSeconds(delay);

        img.sprite = Resources.Load<Sprite>("UI/b_answer_bad");

        if (!enemyAnswered) {
            gameStatus.GetComponent<Text>().text = "Ждем ответа соперника";
        }
    }

    /// <summary>
    /// Ends the duel and fills the result screen. Correct counts come from matching each recorded
    /// answer index against the answer marked correct, over questions 0 to cQuestion. Wrong is
    /// shown as questionsCount minus correct, so unanswered questions count as wrong.
    /// </summary>
    public void handleFinish() {
        gameFinished = true;

        gameBg.SetActive(false);
        resultBg.SetActive(true);

        var myCorrects = 0;
        var enemyCorrects = 0;
        // Example: finishing on cQuestion 4 gives 5 questions, and 3 correct shows 2 wrong.
        var questionsCount = cQuestion + 1;

        for (var i = 0; i < questionsCount; i++) {
            for (var j = 0; j < questions[i].answers.Count; j++) {
                if (questions[i].answers[j].isCorrect == 1 && userAnswers.ContainsKey(i) && j == userAnswers[i]) {
                    myCorrects++;
                }

                if (questions[i].answers[j].isCorrect == 1 && enemyAnswers.ContainsKey(i) && j == enemyAnswers[i]) {

                    enemyCorrects++;
                }
            }
        }

        // A tie puts the local player in the winner slot.
        if (myCorrects >= enemyCorrects) {
            resultWinnerName.GetComponent<Text>().text = GlobalData.username;
            resultWinnerCorrect.GetComponent<Text>().text = myCorrects + string.Empty;
            resultWinnerWrong.GetComponent<Text>().text = (questionsCount - myCorrects) + string.Empty;
            resultLooserName.GetComponent<Text>().text = enemyName;
            resultLooserCorrect.GetComponent<Text>().text = enemyCorrects + string.Empty;
            resultLooserWrong.GetComponent<Text>().text = (questionsCount - enemyCorrects) + string.Empty;
        }
        else {
            resultWinnerName.GetComponent<Text>().text = enemyName;
            resultWinnerCorrect.GetComponent<Text>().text = enemyCorrects + string.Empty;
            resultWinnerWrong.GetComponent<Text>().text = (questionsCount - enemyCorrects) + string.Empty;
            resultLooserName.GetComponent<Text>().text = GlobalData.username;
            resultLooserCorrect.GetComponent<Text>().text = myCorrects + string.Empty;
            resultLooserWrong.GetComponent<Text>().text = (questionsCount - myCorrects) + string.Empty;
        }

        // The master hides and closes the room so no new player joins a finished game.
        if (PhotonNetwork.isMasterClient) {
            if (PhotonNetwork.room != null) {
                PhotonNetwork.room.visible = false;
                PhotonNetwork.room.open = false;
            }
        }

        StartCoroutine(safeLeave());
    }

    /// <summary>
    /// Ensures auth values exist, makes the client join the lobby on connect, names the player
    /// after the stored username and connects; the question download runs alongside the connection.
    /// </summary>
    public void authPhoton() {

        if (PhotonNetwork.AuthValues == null) {
            PhotonNetwork.AuthValues = new AuthenticationValues();
        }

        PhotonNetwork.autoJoinLobby = true;
        PhotonNetwork.playerName = GlobalData.username;
        PhotonNetwork.ConnectUsingSettings("0.5");
        PhotonHandler.StopFallbackSendAckThread();

        StartCoroutine(getQuestions());
    }

    /// <summary>
    /// Polls every 0.5 s until the lobby is joined, then joins the first room holding exactly one
    /// player. If none is found, it creates a room named after the username with two seats and a
    /// 5000 ms player time-to-live.
    /// </summary>
    public void FindRoom() {
        if (PhotonNetwork.insideLobby) {
            RoomInfo[] rooms = PhotonNetwork.GetRoomList();

            Debug.Log("rooms size: " + rooms.Length);

            bool shouldCreate = true;

            // Only the first room with exactly one player gets a JoinRoom call.
            foreach (RoomInfo r in rooms) {
                if (r.playerCount == 1) {
                    PhotonNetwork.JoinRoom(r.name);
                    shouldCreate = false;
                    break;
                }
            }

            if (shouldCreate) {
                RoomOptions roomOptions = new RoomOptions() { MaxPlayers = 2, PlayerTtl = 5000, IsOpen = true, IsVisible = true };
                PhotonNetwork.CreateRoom(GlobalData.username, roomOptions, TypedLobby.Default);
            }
        }
        else {
            StartCoroutine(tryToFindAgain());
        }
    }

    IEnumerator tryToFindAgain() {
        yield return new WaitForSeconds(0.5f);
        FindRoom();
    }

    IEnumerator endOnTimeout() {
        yield return new WaitForSeconds(5.0f);
        leaveTheRoom();
    }

    public override void OnConnectedToMaster() {
        Debug.Log("Joined master");
    }

    public override void OnJoinedLobby() {
        Debug.Log("Joined lobby");
    }

    public override void OnPhotonRandomJoinFailed(object[] codeAndMsg) {
    }

    /// <summary>
    /// The creator becomes master and publishes questionsData for both clients to parse. A joiner
    /// who finds itself alone leaves, because the room's other player is already gone.
    /// </summary>
    public override void OnJoinedRoom() {
        Debug.Log("Joined room: " + PhotonNetwork.room.name);
        if (PhotonNetwork.isMasterClient) {
            PhotonNetwork.room.SetCustomProperties(questionsData, null, true);
        }     
        else {
            if (PhotonNetwork.room.playerCount == 1) {
                PhotonNetwork.LeaveRoom(true);
            }
        }
    }

    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg) {
	}

    public override void OnConnectionFail(DisconnectCause cause) {
        Debug.Log("Disconnected due to: " + cause);
    }

    public void backToMenu() {
        leaveTheRoom();

        SceneManager.LoadScene("Menu");
    }

    public void forceQuit(bool withMessage) {
        SceneManager.LoadScene("Menu");
    }

    /// <summary>
    /// For every question before cQuestion, each dot ends green if the recorded answer matches the
    /// correct one and red otherwise; the inner loop stops at the green match. Dots for the current
    /// and later questions are left as they are, because the inner loop breaks at once.
    /// </summary>
    public void checkCorrectUI() {
        for (var i = 0; i < questions.Count; i++) {
            for (var j = 0; j < questions[i].answers.Count; j++) {
                if (i < cQuestion) {
                    if (questions[i].answers[j].isCorrect == 1 && userAnswers.ContainsKey(i) && j == userAnswers[i]) {
                        answers1[i].GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/dot_green1");

                        break;
                    }
                    else {
                        answers1[i].GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/dot_red1");
                    }
                }
                else {
                    break;
                }
            }
        }


        for (var i = 0; i < questions.Count; i++) {
            for (var j = 0; j < questions[i].answers.Count; j++) {
                if (i < cQuestion) {
                    if (questions[i].answers[j].isCorrect == 1 && enemyAnswers.ContainsKey(i) && j == enemyAnswers[i]) {
                        answers2[i].GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/dot_green1");

                        break;
                    }
                    else {
                        answers2[i].GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/dot_red1");
                    }
                }
                else {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Eases the bar toward the target. The start value is re-read each frame, so each step moves a
    /// growing fraction of the remaining gap, and the loop stops once elapsed time reaches
    /// duration.
    /// </summary>
    IEnumerator animateProgress(GameObject obj, float duration, float targetProgress) {
        float currentTime = 0;

        while (currentTime < duration) {
            float prog = Mathf.Lerp(obj.GetComponent<Image>().fillAmount, targetProgress, currentTime / duration);

            obj.GetComponent<Image>().fillAmount = prog;

            currentTime += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// After a one-second attack animation, the local player loses 0.1 health, the bar animates for
    /// 0.35 s, and then the end check runs.
    /// </summary>
    IEnumerator playerWrongAnimation() {
        playerWrong.SetActive(true);
        playerWrong.GetComponent<Animator>().SetTrigger("attack");

        float animTime = 1.0f;

        yield return new WaitForSeconds(animTime);

        float waitTime = 0.35f;
        p1Hp -= 0.1f;
        StartCoroutine(animateProgress(player1hp, waitTime, p1Hp));

        playerWrong.SetActive(false);
        
        yield return new WaitForSeconds(waitTime);
        
        checkForEnd();
    }

    /// <summary>
    /// Mirrors playerWrongAnimation for the opponent's own wrong answer, taking 0.1 from p2Hp.
    /// </summary>
    IEnumerator enemyWrongAnimation() {
        enemyWrong.SetActive(true);
        enemyWrong.GetComponent<Animator>().SetTrigger("attack");

        float animTime = 1.0f;

        yield return new WaitForSeconds(animTime);

        float waitTime = 0.35f;
        p2Hp -= 0.1f;
        StartCoroutine(animateProgress(player2hp, waitTime, p2Hp));

        enemyWrong.SetActive(false);
        
        yield return new WaitForSeconds(waitTime);
        
        checkForEnd();
    }

    /// <summary>
    /// Moves a fireball from x -200 to 245 over 0.8 s, then takes 0.1 from the opponent's health
    /// and checks for the end.
    /// </summary>
    IEnumerator playerCorrectAnimation() {
        fireball1.SetActive(true);
        fireball1.GetComponent<RectTransform>().localPosition = new Vector3(-200, 485);

        float animTime = 0.8f;

        LeanTween.moveLocalX(fireball1, 245, animTime);

        yield return new WaitForSeconds(animTime);

        fireball1.SetActive(false);

        float waitTime = 0.35f;
        p2Hp -= 0.1f;
        StartCoroutine(animateProgress(player2hp, waitTime, p2Hp));

        yield return new WaitForSeconds(waitTime);

        checkForEnd();
    }

    /// <summary>
    /// Fireball from x 200 to -245. The red overlay flashes when it lands, then the local player
    /// loses 0.1 health.
    /// </summary>
    IEnumerator enemyCorrectAnimation() {
        fireball2.SetActive(true);
        fireball2.GetComponent<RectTransform>().localPosition = new Vector3(200, 485);

        float animTime = 0.8f;

        LeanTween.moveLocalX(fireball2, -245, animTime);

        yield return new WaitForSeconds(animTime);

        enemyDamage();

        fireball2.SetActive(false);

        float waitTime = 0.35f;
        p1Hp -= 0.1f;
        StartCoroutine(animateProgress(player1hp, waitTime, p1Hp));

        yield return new WaitForSeconds(waitTime);

        checkForEnd();
    }

    public void handleEnemyCorrect() {
        StartCoroutine(enemyCorrectAnimation());
    }

    public void handleMeCorrect() {
        StartCoroutine(playerCorrectAnimation());
    }

    /// <summary>
    /// Started by name, like the blink coroutines, so StopCoroutine with the same string could end
    /// it.
    /// </summary>
    public void handleEnemyWrong() {
        StartCoroutine("enemyWrongAnimation");
    }

    /// <summary>
    /// A wrong local answer also flashes the yellow overlay through wrongDamage.
    /// </summary>
    public void handleMeWrong() {
        StartCoroutine("playerWrongAnimation");
        wrongDamage();
    }

    public void wrongDamage() {
        damageOverlay.SetActive(true);
        damageOverlay.GetComponent<Image>().color = new Color32(251, 249, 75, 255);

        StartCoroutine(damageAnim());
    }

    public void enemyDamage() {
        damageOverlay.SetActive(true);
        damageOverlay.GetComponent<Image>().color = new Color32(255, 0, 0, 255);

        StartCoroutine(damageAnim());
    }

    /// <summary>
    /// Fades the overlay to half alpha over 0.35 s, fades it back out over 0.35 s, then hides it.
    /// </summary>
    IEnumerator damageAnim() {
        float damageTime = 0.35f;

        StartCoroutine(FadeInCR(damageOverlay, damageTime, .5f));

        yield return new WaitForSeconds(damageTime);

        StartCoroutine(FadeOutCR(damageOverlay, damageTime, .5f));

        yield return new WaitForSeconds(damageTime);

        damageOverlay.SetActive(false);
    }

    /// <summary>
    /// Keeps the overlay's RGB and only lerps alpha from alphaTarget down to 0 over duration;
    /// FadeInCR does the reverse.
    /// </summary>
    IEnumerator FadeOutCR(GameObject obj, float duration, float alphaTarget) {
        float currentTime = 0;

        while (currentTime < duration) {
            float alpha = Mathf.Lerp(alphaTarget, 0, currentTime / duration);

            obj.GetComponent<Image>().color = new Color(obj.GetComponent<Image>().color.r, obj.GetComponent<Image>().color.g, obj.GetComponent<Image>().color.b, alpha);
            currentTime += Time.deltaTime;
            yield return null;
        }
    }

    IEnumerator FadeInCR(GameObject obj, float duration, float alphaTarget) {
        float currentTime = 0;

        while (currentTime < duration) {
            float alpha = Mathf.Lerp(0, alphaTarget, currentTime / duration);
            obj.GetComponent<Image>().color = new Color(obj.GetComponent<Image>().color.r, obj.GetComponent<Image>().color.g, obj.GetComponent<Image>().color.b, alpha);
            currentTime += Time.deltaTime;
            yield return null;
        }
    }
}
