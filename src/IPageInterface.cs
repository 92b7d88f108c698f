/*
 * Declares the page stack's contract: opening a page by key with an optional title and one or many
 * string arguments, popping the top page, reading titles and the page count, the stack's
 * transforms, and keyed string arguments.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// MainManagerController.Page 提供的页面栈
/// </summary>
public interface IPageInterface
{
	void NewPage (string key);
	void NewPage (string key, string title);
	void NewPage (string key, string title, KeyValuePair<string, string> arg);
	void NewPage (string key, string title, Dictionary<string, string> args);
	void RemovePageFromStack ();
	void SetOriginalTitle (string key, string value);
	string GetPageTitle (string key);
	bool? IsMainPageForKey (string key);
	Transform GetStackTransformPage { get; }
	Transform GetPageParent { get; }
	int GetPageCount { get; }
	string GetArg (string key);
	void AddArg (string key, string value);
}
