/*
 * Version data read from the update JSON, with its release date and change notes added.
 */
using EdModels;
using System;

namespace EdUpdater
{
	public sealed class NewVersionInfo : AppVersionInfo
    {
        public DateTime ReleaseDate { get; set; }

        public string Changes { get; set; }
    }
}
