using System;
using UnityEngine;

// A message box; Open is the one on screen, waiting for the player's answer
public class Dialog
{
	public static Dialog Open;

	public string Title, Message;
	public event Action<bool> OnComplete = delegate { };

	public static Dialog Create(string title, string message, string yes = "OK", string no = null)
	{
		Debug.Log("Dialog: " + title + " - " + message + " [" + yes + (no != null ? "/" + no : "") + "]");
		Open = new Dialog { Title = title, Message = message };
		return Open;
	}

	// The player's answer
	public void Complete(bool yes)
	{
		Open = null;
		OnComplete(yes);
	}
}
