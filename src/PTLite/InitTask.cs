/*
 * Defines bit flags for start-up stages that can be combined. Bits 6 and 7 are skipped, and All
 * sets the low 24 bits.
 */
using System;
using Xamarin.Forms;

namespace PTLite
{
	[Flags]
	public enum InitTask
	{
		None = 0,
		InstallBundle = 1 << 0,
		StartWebBrowser = 1 << 1,
		InitializeScrTextCollection = 1 << 2,
		BeforeRender = 1 << 3,
		Ready = 1 << 4,
		InstallAssets = 1 << 5,
		InstallParatextFiles = 1 << 8,
		SetupParatext = 1 << 9,
		PreSetupParatext = 1 << 10,
		AfterAllParaextSetup = 1 << 11,
		All = (1 << 24) - 1,
	}
}
