/*
 * Serializable record linking a Step value to its UI object, a title and a correctness flag.
 */
using System;
using UnityEngine;

[Serializable]
public class StepData
{
    public Step STEP;
    public GameObject UI;
    public string Title;
    public bool IsCorrect;
    public StepData(Step step, GameObject ui, string title, bool isCorrect)
    {
        STEP = step;
        UI = ui;
        Title = title;
        IsCorrect = isCorrect;
    }
}
