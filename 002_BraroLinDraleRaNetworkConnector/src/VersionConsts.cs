/*
 * Keeps the library version string and its parsed Version form.
 */
using System;

internal static class VersionConsts
{
    internal static readonly Version CommonVersion = new Version(VersionString);
    internal const string VersionString = "3.4.34.84";
}
