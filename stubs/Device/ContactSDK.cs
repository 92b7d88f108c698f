// Stand-in for the native contacts bridge: the address book is the JSON file named by MIMI_CONTACTS (default Device/contacts.json beside the assembly); SMS are kept, not sent
using System;
using System.IO;

public static class ContactSDK
{
	// The last SMS the user was sent to compose: recipient and text.
	public static string LastSmsPhone;
	public static string LastSmsText;

	// The address book as JSON: [{"name": ..., "phone": ...}, ...].
	public static string GetContactsList ()
	{
		string path = Environment.GetEnvironmentVariable ("MIMI_CONTACTS");
		if (string.IsNullOrEmpty (path)) {
			path = Path.Combine (AppContext.BaseDirectory, "Device", "contacts.json");
		}
		return File.ReadAllText (path);
	}

	// Opens the SMS composer with the text to that number.
	public static void SendSNS (string phone, string text)
	{
		LastSmsPhone = phone;
		LastSmsText = text;
		// the composer the user would see
		Console.WriteLine ("SMS composer to " + phone + ": " + text);
	}
}
