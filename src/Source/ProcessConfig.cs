/*
 * Holds one program's launch settings from Config.xml plus runtime state, the last started Process
 * and last start time, that MainForm's timer updates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PBCall
{
    class ProcessConfig
    {
        public Process proc;
        public string user;
        public string pass;
        public string func;
        public string customArgs;
        public string processPath;
        public string processUser;
        public string processPass;
        public string processDomain;
        public DateTime lastExecution;
        public List<ProcessSchedule> processSchedule;
    }
}
