/*
 * Holds the service settings that are serialized to the JSON config file; each property's
 * initializer supplies its default when absent.
 */
using System;
using System.Collections.Generic;

namespace TelsaNex
{
    public class ConfigModel
    {
        public List<string> ServerWhiteList { get; set; } = new List<string>();

        public UInt32 Port { get; set; } = 25;

        public string ErrorMailFrom { get; set; } = "";

        public string ErrorMailTo { get; set; } = "";

    }
}
