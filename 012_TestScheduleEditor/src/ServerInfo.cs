/*
 * Holds an immutable description of a server process: its process id, a notification pipe token, a
 * command pipe token and a script file path, all set once by the constructor.
 */
using System;


namespace TestScheduleEditor
{
    public class ServerInfo
    {
        public int PID { get; }
        public Guid NotificationPipeToken { get; }
        public Guid CommandPipeToken { get; }
        public string ScriptFile { get; }

        public ServerInfo(int pid, Guid notificationPipeToken, Guid commandPipeToken, string scriptFile)
        {
            PID = pid;
            NotificationPipeToken = notificationPipeToken;
            CommandPipeToken = commandPipeToken;
            ScriptFile = scriptFile;
        }
    }
}
