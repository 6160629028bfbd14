/*
 * Declares a delegate type that takes an integer serial and returns a string.
 */
#pragma warning disable 1591

namespace torneTec.PlatformManagement.Platforms
{
  internal delegate string GetProcNameFromSerialFunctor(int serial);
}
