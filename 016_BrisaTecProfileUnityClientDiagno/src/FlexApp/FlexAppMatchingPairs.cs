/*
 * Runs one diagnostic task that reads comma-separated search terms from config, POSTs them as JSON
 * to a local HTTP service, saves the raw reply to a temp file, then reads that file back into
 * product, key and value rows. The rows are written to a CSV file and also grouped by product and
 * by key into an HTML table, which becomes the value of a single TaskItem. ExecuteCheck clears and
 * refills the one TaskGroup held by the instance, so every call returns that same object with
 * fresh contents. Errors in the HTTP step are only logged there and leave an empty reply. Errors
 * while parsing the reply or handling files reach the catch in ExecuteFlexAppVirtualizationTask
 * and become a failed item carrying the exception message.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.UI;
using BrisaTec.ProfileUnity.Client.Diagnostic.ConfigSettings;
using Newtonsoft.Json;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.FlexApp
{
    public class FlexAppMatchingPairs : ITask
    {
        /// <summary>
        /// Used only to delete and write the temp reply file; ReadData reads that file back through
        /// System.IO.File instead.
        /// </summary>
        private readonly ICloudFileSystemReadOnly _cloudFileSystem;
        public string Name { get; set; }
        public Category TaskCategory { get; set; }
        private readonly ILogManager _logManager;
        /// <summary>
        /// Created once per instance and reused, so its Tasks list must be cleared at the start of
        /// each run.
        /// </summary>
        private readonly TaskGroup group;


        public FlexAppMatchingPairs(ICloudFileSystemReadOnly cloudFileSystem, ILogManager logManager)
        {
            _cloudFileSystem = cloudFileSystem;
            _logManager = logManager;
            TaskCategory = Category.FlexApp;
            group = new TaskGroup();
            // GetType() returns the runtime type, so the task and its group carry the class name,
            // "FlexAppMatchingPairs", unless a subclass is used.
            Name = GetType().Name;
            group.Name = Name;
        }

        public TaskGroup ExecuteCheck()
        {
            // Without this, each repeated run would append another task result to the same group.
            group.Tasks.Clear();
            _logManager.WriteDebug("FlexAppMatchingPairs ExecuteCheck Start");
            group.Tasks.Add(ExecuteFlexAppVirtualizationTask());

            // Called after the single task result is added, so the tally sees the finished result.
            Utilities.TallyResults(group);
            _logManager.WriteDebug("FlexAppMatchingPairs ExecuteCheck End");
            return group;
        }

        /// <summary>
        /// Runs the whole pipeline in order: config terms, then the POST and temp file, then
        /// parsing, then the CSV, then grouping and HTML. Any exception thrown here, including one
        /// from a missing setting, a bad reply or a file error, becomes one failed item. A success
        /// adds one passed item only when the HTML is non-empty.
        /// </summary>
        private TaskResult ExecuteFlexAppVirtualizationTask()
        {
            TaskResult tr = new TaskResult();
            tr.Name = "FlexApp Virtualization Information";
            //POST body search string example:
            /*Search
            {
                "QueryList": ["logonexec", "ubisoft"]
            }*/
            try
            {
                // %TEMP% expands for the account running the process, so different accounts write
                // to different temp folders.
                var tempPath = Environment.ExpandEnvironmentVariables(@"%TEMP%\FlexApp_fileMatches.txt");

                //parse config settings variable (FlexAppMatchingPairsSettings.Settings.SearchTerms) into
                //QueryList variable
                var str = ConfigSettings.FlexAppSettings.FlexAppMatchingPairsSettings.Settings.SearchTerms;
                var search = new Search();

                // Split keeps spaces and empty pieces: "logonexec, ubisoft" gives "logonexec" and
                // " ubisoft", and an empty setting gives one empty term; a null setting throws
                // here and is reported by the catch below.
                foreach(var item in str.Split(','))
                {
                    search.QueryList.Add(item);
                }

                _logManager.WriteDebug($"Search List: {search.QueryList}");
                

                //perform search on FlexApp Service
                var flexResult = GatherVirtualizationKeysData(search, tempPath);
                // flexResult is only logged; the data used below is reread from tempPath, where
                // GatherVirtualizationKeysData wrote the same text.
                _logManager.WriteDebug(flexResult);

                //remove unwanted junk from JSON Returned and format for ouput to file:
                //********************************************************************
                var output = ReadData(tempPath);

                //write matching pair csv file to 
                //C:\Windows\Temp\DiagnosticTempFolder\FlexAppDebug\FlexApp_fileMatches.csv
                //**********************************************************************
                var csvOut = string.Join(",", output.Select(x => x.ToString()).ToArray());
                // csvOut puts all rows on one line, separated by commas, with each row's text
                // taken from Output.ToString().
                _logManager.WriteDebug("Matching Pairs csv!");
                _logManager.WriteDebug(csvOut);
                // Fixed folder that is created on first use; File.WriteAllText below replaces any
                // CSV left by an earlier run.
                string path = Path.Combine(@"C:\Windows\Temp\DiagnosticTempFolder", "FlexAppDebug");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                    _logManager.WriteDebug("FLEXAPP FOLDER CREATED " + path);
                }
                
                File.WriteAllText(Path.Combine(path,"FlexApp_fileMatches.csv"), csvOut);


                //get output 
                var list = FlattenDataV2(output);

                //build diagnostic output
                var diagOut = DataToHtmlV2(list);
                // diagOut is empty only when no rows were parsed, and then tr has no result items
                // at all.
                if (!string.IsNullOrEmpty(diagOut.ToString()))
                {
                    tr.Results.Add(new TaskItem()
                    {
                        Name = "FlexApp Search Results",
                        Passed = true,
                        Value = diagOut.ToString()
                    });
                }
                

            }
            catch (Exception e)
            {
                // Catches failures from any step above, so the group still gets a result and
                // ExecuteCheck returns normally.
                tr.Results.Add(new TaskItem()
                {
                    Name = "FlexApp Search Results",
                    Passed = false,
                    Value = "FlexAppMatchingPairs Failed " + e.Message
                });
            }
            
            return tr;
        }

        /// <summary>
        /// Serializes to the body shape shown above, for example
        /// {"QueryList":["logonexec","ubisoft"]}.
        /// </summary>
        class Search
        {
            public List<string> QueryList { get; set; } = new List<string>();
        }
        /// <summary>
        /// One static HttpClient is shared by all instances and calls instead of being created per
        /// request.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient();
        /// <summary>
        /// Posts the serialized terms to the local service, replaces the temp file with the reply
        /// text and returns that text. On an exception it logs and returns whatever result held at
        /// that point. Because InvokeWebRequest catches its own errors and returns an empty string,
        /// an empty reply is still written to the file.
        /// </summary>
        private string GatherVirtualizationKeysData(Search searchString, string tempPath)
        {
            string result = String.Empty;
            _logManager.WriteDebug("Search Script POST VirtulizationKeys Running");
            string postData = JsonConvert.SerializeObject(searchString);
            try
            {
                result = InvokeWebRequest(@"http://localhost:9072/api/virtualizedkeys/search", postData);
                _logManager.WriteDebug(result);

                if (_cloudFileSystem.File.Exists(tempPath))
                {
                    _cloudFileSystem.File.Delete(tempPath);
                    
                }
                
                _cloudFileSystem.File.WriteAllText(tempPath, result);
            }
            catch (WebException ex)
            {
                var response = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                _logManager.WriteDebug(response);
                _logManager.WriteDebug(ex.Message);
                _logManager.WriteDebug(ex.InnerException);

            }
            catch(Exception ex2)
            {
                _logManager.WriteDebug(ex2.Message);
                _logManager.WriteDebug(ex2.InnerException);
            }
            _logManager.WriteDebug("Search Script POST VirtulizationKeys Ran");
            return result;
        }
        /// <summary>
        /// Posts postData as UTF-8 JSON and returns the response body. The status code is not
        /// checked, so the body of an error response is returned like a normal one. Any exception
        /// is logged, and the result is an empty string.
        /// </summary>
        private string InvokeWebRequest(string url, string postData)
        {
            string result = String.Empty;
            //implements static http client.
            try
            {

                _logManager.WriteDebug("postData: " + postData);
                var httpContent = new StringContent(postData, Encoding.UTF8, "application/json");
                // .Result blocks the calling thread until the reply arrives; a failure from the
                // task comes as an AggregateException, which the general catch below handles.
                var response = _client.PostAsync(url, httpContent).Result;
                if (response.Content != null)
                {
                    result = response.Content.ReadAsStringAsync().Result;
                    _logManager.WriteDebug(result);
                }
            }
            catch (WebException ex)
            {
                var response = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                _logManager.WriteDebug(response);
                _logManager.WriteDebug(ex.Message);
                _logManager.WriteDebug(ex.InnerException);

            }
            catch (Exception ex2)
            {
                _logManager.WriteDebug(ex2.Message);
                _logManager.WriteDebug(ex2.InnerException);

            }
            return result;
        }
        /// <summary>
        /// Deserializes the saved reply and emits one Output per value of each matching key. Each
        /// Output takes the key's first product and its path. For example, a key with Path
        /// "HKLM\Software\X", MatchingProducts ["A","B"] and two values v1=1 and v2=2 yields two
        /// rows, both for product "A" under that path.
        /// </summary>
        private List<Output> ReadData(string tempPath)
        {
            var output = new List<Output>();

            var parsed = JsonConvert.DeserializeObject<TopLevelParsedJson>(File.ReadAllText(tempPath));
            foreach (var matchingKey in parsed.MatchingKeys)
            {
                // Only the first product is used; an empty MatchingProducts list throws here, and
                // the whole task is reported as failed.
                string product = matchingKey.MatchingProducts[0].ToString();

                string path = string.Empty;
                // A missing path becomes an empty string, so later grouping and dictionary keys
                // are never null.
                if (matchingKey.Path != null)
                {
                    path = matchingKey.Path.ToString();
                }

                foreach (var value in matchingKey.Values.ToList())
                {
                    Output o = new Output();
                    o.Product = product;

                    RegistryEntry r = new RegistryEntry();
                    
                    // A value without Name or Data leaves that RegistryEntry field at its default.
                    if (value.Name != null)
                    {
                        r.ValueName = value.Name.ToString();
                    }

                    if (value.Data != null)
                    {
                        r.Data = value.Data.ToString();
                    }

                    r.Key = path;


                    o.Entry = r;

                    _logManager.WriteDebug("Adding " + o);
                    output.Add(o);
                }
            }

            return output;
        }
        /// <summary>
        /// Groups rows by product in first-seen order, then by key path within each product, and
        /// keeps one entry per value name. For example, rows (A, K1, v1=1), (A, K1, v1=2) and (A,
        /// K2, v3=3) give one report entry for A, with K1 holding only v1=1 and K2 holding v3=3.
        /// </summary>
        private List<ReportEntry> FlattenDataV2(List<Output> myOutput)
        {
            List<ReportEntry> reportOutputObj = new List<ReportEntry>();

            
            string[] products = myOutput.Select(x => { return x.Product; }).Distinct().ToArray();

            for (int i = 0; i < products.Length; i++)
            {
                string product = products[i];
                ReportEntry reportEntry = new ReportEntry();
                reportEntry.Product = product;
                reportEntry.Entries = new Dictionary<string, List<RegistryEntry>>();
                reportOutputObj.Add(reportEntry);
                // Distinct keeps the order in which keys first appear for this product.
                string[] keys = myOutput.Where(x => { return x.Product == product; }).Select(x => { return x.Entry.Key; }).Distinct().ToArray();

                for (int j = 0; j < keys.Length; j++)
                {
                    string key = keys[j];
                    // GroupBy with First keeps the earliest entry for each value name and drops
                    // later duplicates; entries with a null name also form one group.
                    List<RegistryEntry> EntriesForKey = myOutput.Where(x => { return x.Product == product && x.Entry.Key == key; })
                        .Select(x => { return x.Entry; })
                        .GroupBy(x => { return x.ValueName; })
                        .Select(x => { return x.First(); })
                        .ToList();
                    // Add cannot collide because keys were made distinct above, and keys cannot be
                    // null because ReadData substitutes an empty string.
                    reportEntry.Entries.Add(key, EntriesForKey);
                }
            }

            
            return reportOutputObj;
        }
        /// <summary>
        /// Builds a two-column table with one row per product. The second cell lists each key path
        /// followed by its indented name = data lines, and every inserted text is HTML-encoded. An
        /// empty list returns an empty writer, which makes the caller skip adding a result item.
        /// </summary>
        private StringWriter DataToHtmlV2(List<ReportEntry> flattenedList)
        {
            StringWriter minorTableInfo = new StringWriter();
            if (flattenedList.Count == 0)
            {
                return minorTableInfo;
            }
            HtmlTextWriter mTableInfo = new HtmlTextWriter(minorTableInfo);
            mTableInfo.Write(@"<table class=""table table-bordered"">");
            mTableInfo.Write(@"   <thead>");
            mTableInfo.Write(@"      <tr>");
            mTableInfo.Write(@"         <th>Packages</th>");
            mTableInfo.Write(@"         <th>Registry Entries</th>");
            mTableInfo.Write(@"      </tr>");
            mTableInfo.Write(@"   </thead>");
            mTableInfo.Write(@"   <tbody>");

            foreach (var reportEntry in flattenedList)
            {
                
                mTableInfo.Write(@"      <tr>");
                mTableInfo.Write(@"         <td>" + WebUtility.HtmlEncode(reportEntry.Product) + "</td>");
                
                mTableInfo.Write(@"         <td>");
                foreach (var reportEntryEntry in reportEntry.Entries)
                {
                    mTableInfo.Write(@"            " + WebUtility.HtmlEncode(reportEntryEntry.Key) + "<br>");
                    
                    foreach (var reportEntryEntryEntry in reportEntryEntry.Value)
                    {
                        mTableInfo.Write(@"            &nbsp;&nbsp;&nbsp;" + WebUtility.HtmlEncode(reportEntryEntryEntry.ValueName) + " = " + WebUtility.HtmlEncode(reportEntryEntryEntry.Data) + "<br>");
                    }
                }
                mTableInfo.Write(@"         </td>");
                
                mTableInfo.Write(@"      </tr>");
            }
            mTableInfo.Write(@"   </tbody>");
            mTableInfo.Write(@"</table>");
            // Interpolating the StringWriter calls its ToString, which logs the full generated
            // HTML.
            _logManager.WriteDebug($"Search Results Output: {minorTableInfo}");
            return minorTableInfo;
        }
    }
}
