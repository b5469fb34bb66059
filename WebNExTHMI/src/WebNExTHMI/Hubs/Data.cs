/*
 * A mutable record of text payloads, raw bytes and access fields; by default hashOk is false with
 * hash 0, and status and level start at zero.
 */
namespace WebNExTHMI.Hubs
{
    using Microsoft.AspNetCore.SignalR;
    using Microsoft.Extensions.Configuration;
    using Mindscape.Raygun4Net;
    using Mindscape.Raygun4Net.AspNetCore;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using Utilities;

    public class Data {
        public int status = 0;
        public string data;
        public string controls;
        public string commands;
        public string animations;
        public string entities;
        public string style;
        /// <summary>
        /// Read from Server.remoteAddress each time an instance is built, so later reassignment of
        /// that field leaves existing instances unchanged.
        /// </summary>
        public string id = Server.remoteAddress;
        public IDictionary<string, string> listStrings = new Dictionary<string, string>();
        public byte[] dataArray;
        public bool hashOk = false;
        public uint hash = 0;
        public string role = "";
        public int level = 0; // compatible with IDS
        public int mask = 0x00FFFFFF; // compatible with IDS (SHA224 level 0)
        public string signature = "";
        public bool requireUserLogin = false;
        public long delayUnloadSecs = 0;
        public bool keepAlwaysInMemory = false; // get all data changes, regardless of hosting Client
        public string fullPath;
    }
}
