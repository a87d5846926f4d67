/*
 * Plain data for one question: an id, the question text and its list of AnswerModel entries.
 */
using System.Collections.Generic;

public class QuestionModel {
    public string id;
    public string question;
    public List<AnswerModel> answers;
}
