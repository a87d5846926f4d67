/// <summary>
/// Plain data for one answer choice: an id, its text and an int isCorrect.
/// </summary>
public class AnswerModel {
    public string id;
    public string text;
    public int isCorrect;
}
