/*
 * Parses the clicked button's name into a supervise type, stores it, shows a loading circle and
 * starts the release step.
 */
using System;
using UnityEngine;

public class MimiBox : MonoBehaviour {

	public MimiBox()
	{
	}
	public void Close()
	{
		Destroy (gameObject);
	}

	public void OnBtnClicked()
	{
		// Enum.Parse throws if the button name matches no enum member.
		RSuperviseType type = (RSuperviseType)Enum.Parse(typeof(RSuperviseType), UIButton.current.name);
		RStepAssistant._RType = type;
		ShowSupervise._Instance.ShowCircleLoding(45, Vector3.zero);
		AppController.App.ToRelease();
	}
}
