// Stand-in for the native torch bridge: keeps whether the torch is on
public static class FlashLight
{
	// Whether the torch is on.
	public static bool trunonAndoff;

	// Switches the torch on or off.
	public static void OpenFlashLight ()
	{
		trunonAndoff = !trunonAndoff;
	}
}
