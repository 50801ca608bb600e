namespace ElbeVio.Pos.Printing.EscPos;

/// <summary>Pin del conector al que está conectado el cajón de dinero.</summary>
public enum DrawerPin : byte
{
	/// <summary>
	/// The value is the byte sent as the pin selector in the drawer pulse.
	/// </summary>
	Pin2 = 0x00,
	Pin5 = 0x01
}
