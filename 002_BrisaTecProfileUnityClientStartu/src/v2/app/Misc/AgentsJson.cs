/*
 * Keeps a list of display-name and path pairs in a JSON file and edits it in place. Add and Remove
 * each read the whole file through Read, change the list in memory, and rewrite the whole file
 * through Write. The file is therefore the only state these methods share.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
/// <summary>
/// Keeps track of the processes that we deem worthy to notifiy ProfileUnity about.
/// </summary>
    public class AgentsJson
    {
        public List<Agent> Agents = new List<Agent>();

        public class Agent
        {
            public string DisplayName;
            public string Path;
        }

        public static AgentsJson Read(string file)
        {
            // Returns null when the file's JSON deserializes to null, such as the literal null;
            // Add and Remove treat that result like a missing file.
            return JsonConvert.DeserializeObject<AgentsJson>(File.ReadAllText(file)); 
        }

        public static void Write(AgentsJson agents, string file)
        {
            // Replaces the file's whole content with indented JSON.
            File.WriteAllText(file, JsonConvert.SerializeObject(agents, Formatting.Indented));  
        }

        /// <summary>
        /// Works as an upsert keyed by display name, using ordinal, case-sensitive comparison. An
        /// existing entry named "Agent A" gets its path replaced, while "agent a" is appended as a
        /// new entry. Only the first matching entry is updated.
        /// </summary>
        public static void Add(string displayname, string path, string file)
        {
            AgentsJson agents = null;
            var found = false;
            if (File.Exists(file))
            {
                agents = Read(file);
                if (agents != null)
                {
                    foreach (var agent in agents.Agents)
                    {
                        if (displayname.Equals(agent.DisplayName))
                        {
                            agent.Path = path;
                            found = true;
                            break;
                        }
                    }
                }
            }
            if (agents == null)
            {
                agents = new AgentsJson();
            }
            if (!found)
            {
                agents.Agents.Add(new Agent { DisplayName = displayname, Path = path });
            }
            Write(agents, file);
        }

        public static void Remove(string displayname, string file)
        {
            // Returns without writing when the file is absent, reads as null, or holds no entry
            // with the name. Otherwise only the first matching entry is removed before the
            // rewrite.
            if (!File.Exists(file))
            {
                return;
            }
            var agents = Read(file);
            if (agents == null)
            {
                return;
            }
            Agent found = null;
            foreach (var agent in agents.Agents)
            {
                if (displayname.Equals(agent.DisplayName))
                {
                    found = agent;
                    break;
                }
            }
            if (found == null)
            {
                return;
            }
            agents.Agents.Remove(found);
            Write(agents, file);
        }
    }
}
