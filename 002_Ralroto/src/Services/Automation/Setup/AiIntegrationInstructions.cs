/*
 * Maps a numeric client choice to a setup guide address and to a ready-to-paste prompt that tells
 * an AI assistant how to register RALROTO's bundled executable as a local STDIO MCP server.
 * GetPrompt sends Grok and Claude to CLI prompts that embed a PowerShell command, gives Copilot a
 * prompt that checks compatibility first, and gives every other value the shared Codex/ChatGPT
 * prompt. GetBootstrapPrompt builds a separate prompt that asks the assistant to run the
 * application's own executable with --install-codex-plugin and act on the JSON status it prints.
 * Every member is static and keeps no state.
 */
namespace ralroto.Services.Automation.Setup
{
    internal static class AiIntegrationInstructions
    {
        public const string OpenAiGuide =
            "https://learn.chatgpt.com/docs/extend/mcp";
        public const string MicrosoftGuide =
            "https://learn.microsoft.com/en-us/windows/ai/mcp/servers/mcp-server-overview";
        public const string GrokGuide =
            "https://docs.x.ai/build/overview";
        public const string ClaudeGuide =
            "https://code.claude.com/docs/en/setup";
        /// <summary>
        /// Client identifiers are plain ints from 0 to 4; no method here rejects other values, and
        /// each lookup falls back to the Codex/ChatGPT branch.
        /// </summary>
        public const int CodexClient = 0;
        public const int ChatGptClient = 1;
        public const int CopilotClient = 2;
        public const int GrokClient = 3;
        public const int ClaudeClient = 4;

        /// <summary>
        /// True only for Grok and Claude, the two clients whose prompts contain a shell command to
        /// run.
        /// </summary>
        public static bool IsCliClient(int client)
        {
            return client == GrokClient || client == ClaudeClient;
        }

        /// <summary>
        /// Codex, ChatGPT and any unknown number all land on the final fallback and get the OpenAI
        /// guide.
        /// </summary>
        public static string GetGuide(int client)
        {
            if (client == GrokClient)
                return GrokGuide;
            if (client == ClaudeClient)
                return ClaudeGuide;
            return client == CopilotClient ? MicrosoftGuide : OpenAiGuide;
        }

        /// <summary>
        /// Lines inside each prompt are joined with \r\n. The executable path is inserted into the
        /// Grok, Claude and shared prompts; the Copilot text does not use it.
        /// </summary>
        public static string GetPrompt(int client, string executable)
        {
            if (client == GrokClient)
                return GetGrokPrompt(executable);
            if (client == ClaudeClient)
                return GetClaudePrompt(executable);

            // The Copilot prompt only asks the assistant to confirm local MCP support and to
            // report the limitation, so it needs no executable path.
            return client == CopilotClient
                ? "I want to connect the RALROTO desktop application to Microsoft Copilot on this Windows PC. First establish whether this exact Copilot client supports third-party local MCP tools. Use Microsoft's current official documentation. Do not treat GitHub Copilot, Copilot Studio, or a Windows registry entry as proof of consumer Copilot compatibility. If local tools are unavailable, explain the limitation without claiming installation succeeded. RALROTO's AI integrations window has the available setup options."
                : "Connect to the RALROTO desktop on this Windows PC. If RALROTO tools are already available, reuse that connection. Otherwise configure a local STDIO MCP server named ralroto with this executable:\r\n" + executable + "\r\nArguments: none.\r\nIf you can run local commands, Codex supports `codex mcp add ralroto -- <executable>`; pass the path as a single argument and preserve existing settings. Do not add a second connection if the RALROTO plugin is already installed. If you cannot configure local tools, guide me through Settings > MCP servers > Add server in a supported desktop client. Browser chats cannot access this executable directly.\r\n\r\nAfter connecting, call ralroto_reset_session, ralroto_get_connection_status, and ralroto_list_tool_categories. Verify RALROTO is ready, then read its current table. Use only advertised desktop tools; respect RALROTO confirmations. Report whether a real tool call succeeded. Do not repeat an interrupted write before checking its outcome.";
        }

        private static string GetGrokPrompt(string executable)
        {
            // The path goes inside a PowerShell single-quoted literal, where a doubled quote is
            // the only escape, so each ' becomes ''; for example C:\A'B\x.exe is written as
            // 'C:\A''B\x.exe'.
            return "Connect the official Grok CLI on Windows to this RALROTO installation. Keep RALROTO open. Install Grok using https://docs.x.ai/build/overview and sign in with grok login if needed. Inspect grok mcp list --json first. Preserve existing MCP settings and reuse an existing RALROTO connection. If ralroto names another server, resolve that conflict with me before changing it.\r\n\r\nFor a new connection, run in PowerShell:\r\ngrok mcp add --scope user --transport stdio ralroto -- '" + executable.Replace("'", "''") + "'\r\n\r\nRun grok mcp doctor ralroto, then start a new Grok session. Call ralroto_reset_session, ralroto_get_connection_status and ralroto_list_tool_categories, then read the current RALROTO table. Use the tool names advertised by Grok, which may include a server prefix. Respect RALROTO confirmations and report whether a real tool call succeeded. If multiple RALROTO instances are open, select the intended process using RALROTO_PROCESS_ID or --process-id. Do not repeat an interrupted write before checking its outcome.";
        }

        private static string GetClaudePrompt(string executable)
        {
            // Same single-quote doubling as the Grok prompt; the command differs only in using
            // claude instead of grok and checking with claude mcp get.
            return "Connect the official Claude Code CLI on Windows to this RALROTO installation. Keep RALROTO open. Install Claude Code using https://code.claude.com/docs/en/setup and sign in with claude auth login if needed. Inspect claude mcp get ralroto first. Preserve existing MCP settings and reuse an existing RALROTO connection. If ralroto names another server, resolve that conflict with me before changing it.\r\n\r\nFor a new connection, run in PowerShell:\r\nclaude mcp add --scope user --transport stdio ralroto -- '" + executable.Replace("'", "''") + "'\r\n\r\nRun claude mcp get ralroto, then start a new Claude session. Call ralroto_reset_session, ralroto_get_connection_status and ralroto_list_tool_categories, then read the current RALROTO table. Use the tool names advertised by Claude, which carry the mcp__ralroto__ server prefix. Respect RALROTO confirmations and report whether a real tool call succeeded. If multiple RALROTO instances are open, select the intended process using RALROTO_PROCESS_ID or --process-id. Do not repeat an interrupted write before checking its outcome.";
        }

        public static string GetBootstrapPrompt()
        {
            // The executable is resolved next to the running application's base directory instead
            // of being passed in, so the prompt always names this installation's copy.
            var executable = System.IO.Path.Combine(
                System.AppDomain.CurrentDomain.BaseDirectory,
                "ralroto-2.exe");
            // The ready_for_app_install status and the open_in_codex field named here are the ones
            // TryExecute writes when it handles --install-codex-plugin and Codex cannot be found.
            return "Install the RALROTO integration for this Windows account. Run the following executable with the single argument --install-codex-plugin using a local process tool and wait for its JSON result:\r\n" +
                executable +
                "\r\nIf status is ready_for_app_install, open the returned open_in_codex link and ask me to complete installation there. Keep the normal RALROTO window open. Start a new conversation after installation and verify ralroto_get_connection_status and a table read. If this chat cannot run local commands, guide me to RALROTO > Additional > Add-Ins > AI integrations > Install / Update.";
        }
    }
}
