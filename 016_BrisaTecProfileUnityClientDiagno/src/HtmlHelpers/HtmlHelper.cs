/*
 * Builds one self-contained HTML diagnostic report page. GenerateHtmlReport turns each task of
 * each group into a Bootstrap table, using GetTaskValues for the rows and CreateGridBootstrap for
 * the markup. It wraps these tables in a page that inlines a base64 icon image, stylesheet and
 * script resources, and a dynatree navigation tree built from the caller's tree text. Clicking a
 * tree node shows or hides tables by CSS class: a task name with its whitespace removed must equal
 * the class that CreateGridBootstrap writes, so task names drive both sides. CreateTreeBranch
 * builds the leaf nodes for a group's tasks in the same Sequence order and marks failed tasks with
 * the "nick" class, which the page styles red.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.HtmlHelpers
{
    public static class HtmlHelper
    {
        #region CreateTable

        /// <summary>
        /// Strips all whitespace from the task name to form the div id and appends "grid" for the
        /// table id; for example, "Disk Space" gives "DiskSpace" and "DiskSpacegrid", returned as
        /// the pair (gridName, markup).
        /// </summary>
        private static KeyValuePair<string, string> CreateHtmlTableTag(string taskName)
        {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(stringWriter);
            string trimmedTaskName = Regex.Replace(taskName, @"\s+", "");
            string gridName = trimmedTaskName + "grid";
            writer.Write("\t <div id=\"{0}\">  <table id=\"{1}\"></table> </div>", trimmedTaskName, gridName);
            return new KeyValuePair<string, string>(gridName, stringWriter.ToString());
        }

        /// <summary>
        /// Writes a heading div and a wrapper div as siblings that both carry the task name with
        /// its spaces removed as a class. The page script then shows or hides the pair together,
        /// for example ".FlexAppVirtualizationInformation". Only spaces are removed here, while the
        /// script removes all whitespace from titles, so matching relies on task names having no
        /// other whitespace inside.
        /// </summary>
        private static string CreateGridBootstrap(TaskResult taskResult, List<string> jsonData)
        {
            var trimmedTaskName = taskResult.Name.Trim().Replace(" ", "");
            var groupName = taskResult.Name.Trim();
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
            htmlWriter.Write("  <div class=\"panel-heading {0}\">" + "{1}" + "</div>", trimmedTaskName, groupName);
            htmlWriter.Write("\t\t\t<div class=\"" + "{0}" + "\" data-example-id=bordered-table>", trimmedTaskName);
            htmlWriter.Write("    <table class=\"" + "table table-bordered" + "\">");
            htmlWriter.Write("        <thead>");
            htmlWriter.Write("            <tr>");
            htmlWriter.Write("                <th>Name</th>");
            htmlWriter.Write("                <th>Passed</th>");
            htmlWriter.Write("                <th>Value</th>");
            htmlWriter.Write("            </tr>");
            htmlWriter.Write("        </thead>");
            htmlWriter.Write("        <tbody>");
            foreach (string jdata in jsonData)
            {
                // Each row string is cut at every "'," sequence; an input such as
                // 'Disk','True','Ok' gives 'Disk, 'True and 'Ok', and stripping quotes leaves
                // Disk, True and Ok. Fewer than three parts throws IndexOutOfRangeException, and
                // parts after the third are dropped.
                var data = jdata.Split(new String[] { "'," }, StringSplitOptions.None);
                htmlWriter.Write("            <tr>");
                // Every single quote is removed from each cell, and the cell text is written
                // without HTML encoding.
                htmlWriter.Write("                <td>{0}</td>", data[0].Replace("'", ""));
                htmlWriter.Write("                <td>{0}</td>", data[1].Replace("'", ""));
                htmlWriter.Write("                <td>{0}</td>", data[2].Replace("'", ""));
                htmlWriter.Write("            </tr>");
            }

            htmlWriter.Write("        </tbody>");
            htmlWriter.Write("    </table>");
            htmlWriter.Write("</div>");
            htmlWriter.Write("\t\t");
            return stringWriter.ToString();
        }

        //Create a JS function per grid
        private static string CreateGrid(string gridName, string gridDescription, string jsonData)
        {
            // The function is named after gridName, so gridName must be a valid JavaScript
            // identifier as well as the table element's id.
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
            // Doubled braces in calls that pass a format argument are String.Format escapes and
            // come out as single braces; lines without arguments are written literally, so their
            // single braces stay as they are.
            htmlWriter.Write("function {0}() {{", gridName);
            // jsonData is inserted verbatim between brackets, so it must be JavaScript for
            // comma-separated row arrays.
            htmlWriter.Write("var data = [{0}];", jsonData);
            htmlWriter.Write("$(\"#{0}\").jqGrid({{", gridName);
            htmlWriter.Write("    datatype: \"local\",");
            htmlWriter.Write("    height: 500, width: 900,");
            htmlWriter.Write("    colNames: ['Name', 'Passed', 'Value'],");
            htmlWriter.Write("    colModel: [{");
            htmlWriter.Write("        name: 'name',");
            htmlWriter.Write("        index: 'name',");
            htmlWriter.Write("        width: 90");
            htmlWriter.Write("        },");
            htmlWriter.Write("    {");
            htmlWriter.Write("        name: 'value',");
            htmlWriter.Write("        index: 'value',");
            htmlWriter.Write("        width: 60");
            htmlWriter.Write("        },");
            htmlWriter.Write("    {");
            htmlWriter.Write("        name: 'passed',");
            htmlWriter.Write("        index: 'passed',");
            htmlWriter.Write("        width: 240,height: 400}");
            htmlWriter.Write("    ],");
            htmlWriter.Write("gridview: true,");
            htmlWriter.Write("    caption: \"{0}\"", gridDescription);
            htmlWriter.Write("});");
            // Row elements are mapped by position through names: element 0 goes to 'name', element
            // 1 to 'value' and element 2 to 'passed', which are the first, second and third
            // columns labelled Name, Passed and Value.
            htmlWriter.Write("var names = [\"name\", \"value\", \"passed\"];");
            htmlWriter.Write("var mydata = [];");
            htmlWriter.Write("for (var i = 0; i < data.length; i++) {");
            htmlWriter.Write("    mydata[i] = {};");
            htmlWriter.Write("    for (var j = 0; j < data[i].length; j++) {");
            htmlWriter.Write("        mydata[i][names[j]] = data[i][j];");
            htmlWriter.Write("    }");
            htmlWriter.Write("}");
            htmlWriter.Write("for (var i = 0; i <= mydata.length; i++) {");
            htmlWriter.Write("    $(\"#{0}\").jqGrid('addRowData', i + 1, mydata[i]);", gridName);
            htmlWriter.Write("}");
            htmlWriter.Write("$(\"#{0}\").jqGrid('setGridParam', {{ondblClickRow: function(rowid,iRow,iCol,e){{}}}});", gridName);
            htmlWriter.Write("}");
            return stringWriter.ToString();
        }

        /// <summary>
        /// Returns one string per result item, formatted by Utilities.ToJsonValues; a task with no
        /// results gives an empty list, so its table has only a header.
        /// </summary>
        private static List<string> GetTaskValues(TaskResult tr)
        {
            List<string> result = new List<string>();
            if (tr.Results.Count > 0)
            {
                foreach (var task in tr.Results)
                {
                    string retVal = Utilities.ToJsonValues(task);
                    result.Add(retVal);
                }
            }

            return result;
        }

        #endregion CreateTable

        /// <summary>
        /// Task tables are emitted group by group in the given order, and within each group sorted
        /// by Sequence. The tree text is inserted verbatim as the elements of the dynatree children
        /// array. The returned string is the whole page, with every resource inlined, so the file
        /// needs no other files to open.
        /// </summary>
        public static string GenerateHtmlReport(string tree, List<TaskGroup> tasks)
        {
            List<TaskGroup> listTasks = tasks;
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);

            System.Text.StringBuilder htmlContent = new System.Text.StringBuilder();
            foreach (var group in listTasks)
            {
                foreach (TaskResult task in group.Tasks.OrderBy(x => { return x.Sequence; }))
                {
                    var tagInfo = CreateHtmlTableTag(task.Name.Trim());
                    htmlContent.AppendLine(CreateGridBootstrap(task, GetTaskValues(task)));
                }
            }
            htmlWriter.WriteLine(@"<!DOCTYPE HTML PUBLIC ""-//W3C//DTD HTML 4.01//EN"" ""http://www.w3.org/TR/html4/strict.dtd"">");

            // Mark-of-the-web comment, which makes Internet Explorer treat a locally opened file
            // as Internet-zone content, so its scripts can run without the local-file prompt.
            htmlWriter.WriteLine(@"<!-- saved from url=(0014)about:internet -->");
            htmlWriter.Write("<html>");
            htmlWriter.Write("<head>");
            htmlWriter.Write(" <meta charset=\"" + "utf-8" + "\">");
            htmlWriter.Write("</head>");
            // The page starts hidden and becomes visible only when js_Load runs at onload.
            htmlWriter.Write("<body style=\"" + "visibility: hidden;" + "\" onload=\"" + "js_Load()" + "\">");
            htmlWriter.Write("<img id=\"dynatree_icons_gif\" src=\"" + "data:image/gif;base64,");
            using (MemoryStream m = new MemoryStream())
            {
                // The embedded image is re-encoded as GIF into memory and written base64-encoded
                // into the img src data URI opened on the line above.
                Properties.Resources.dynatree_icons.Save(m, System.Drawing.Imaging.ImageFormat.Gif);
                string result = Convert.ToBase64String(m.GetBuffer());

                htmlWriter.Write(result);
            }
            htmlWriter.Write("\" alt=\"" + "Icons" + "\" style=\"" + "position: absolute; visibility: hidden;" + "\">");
            htmlWriter.Write("<div class=\"" + "container-fluid text-left" + "\">    ");
            htmlWriter.Write("  <div class=\"" + "row content" + "\">");
            // Stays empty in the markup; the dynatree script at the end fills it with the
            // navigation tree.
            htmlWriter.Write("    <div class=\"" + "col-sm-2 sidenav" + "\" id=\"" + "tree" + "\">");
            htmlWriter.Write("  ");
            htmlWriter.Write("    </div>");
            htmlWriter.Write("   <div class=\"" + "viewAll" + "\">");
            htmlWriter.Write("   <button id=\"" + "btnViewAll" + "\" type=\"" + "button" + "\" class=\"" + "btn btn-primary" + "\">VIEW ALL TASKS</button>\t\t\t");
            htmlWriter.Write("   </div> ");
            // Holds the task tables; the tree and the View All button show and hide its direct
            // child divs.
            htmlWriter.Write("    <div class=\"" + "col-sm-12" + "\" id=\"" + "contents" + "\"> ");
            htmlWriter.Write("  ");
            htmlWriter.Write(htmlContent.ToString());
            htmlWriter.Write("\t\t </div>");
            htmlWriter.Write("\t\t");
            htmlWriter.Write("\t\t\t");
            htmlWriter.Write("          <div id=\"" + "info" + "\"> </div>");
            htmlWriter.Write("\t\t\t</div>");
            htmlWriter.Write("\t\t");
            htmlWriter.Write("  </div>");
            htmlWriter.Write("</div>");
            var script = string.Empty;
            htmlWriter.Write("<style>");
            // Each resource is split on Environment.NewLine and written back with no separator, so
            // blank lines are dropped and line breaks are removed; the resource text must still
            // parse when joined this way.
            foreach (string line in Properties.Resources.bootstrapcss_min.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
            {
                htmlWriter.Write(line);
            }
            foreach (string line in Properties.Resources.ui_dynatreecss.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
            {
                htmlWriter.Write(line);
            }
            // The CSS resources end here, and one script element follows; jQuery is written first
            // because Bootstrap's JavaScript and jQuery UI need it to be loaded.
            htmlWriter.Write("</style><script>");

            foreach (string line in Properties.Resources.jquery_2_2_3_min.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
            {
                htmlWriter.Write(line);
            }

            foreach (string line in Properties.Resources.bootstrapjs_min.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
            {
                htmlWriter.Write(line);
            }

            foreach (string line in Properties.Resources.jquery_ui_min.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
            {
                htmlWriter.Write(line);
            }

            htmlWriter.Write("</script>");

            // This resource is written outside any style or script element, so its text goes into
            // the page as raw markup.
            foreach (string line in Properties.Resources.dynatree.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
            {
                htmlWriter.Write(line);
            }
            htmlWriter.Write("  ");
            htmlWriter.Write("  <!-- Grid -->");
            htmlWriter.Write("  <style>");

            // Later rules of equal specificity override earlier ones, so the second .row.content
            // rule (900px height) and the second .sidenav rule (#f1f1f1 background, 100% height)
            // win over the first ones.
            htmlWriter.Write("\t.viewAll {");
            htmlWriter.Write("\tposition: absolute;");
            htmlWriter.Write("padding-bottom:10px;");
            htmlWriter.Write("\tright: 15px;");
            htmlWriter.Write("" + "z-index: 1;");
            htmlWriter.Write("top: 3px;");
            htmlWriter.Write("margin: 6px;");
            htmlWriter.Write("" + "");
            htmlWriter.Write("} ");
            htmlWriter.Write("html,body");
            htmlWriter.Write("{");
            htmlWriter.Write("\theight:" + "100%;");
            htmlWriter.Write("\t" + "width:100%;");
            htmlWriter.Write("}");
            htmlWriter.Write("");
            htmlWriter.Write("body > .container-fluid");
            htmlWriter.Write("{");
            htmlWriter.Write("\theight:" + "100%;");
            htmlWriter.Write("\t" + "width:100%;");
            htmlWriter.Write("}");
            htmlWriter.Write("");
            htmlWriter.Write(".row.content");
            htmlWriter.Write("{");
            htmlWriter.Write("\tbackground-color:#FFF;");
            htmlWriter.Write("\t" + "height:100%;");
            // The 250px left padding leaves room for the fixed sidebar, which .sidenav pulls into
            // place with a -250px margin and a 250px width.
            htmlWriter.Write("\tpadding-left:250px;");
            htmlWriter.Write("}");
            htmlWriter.Write("");
            htmlWriter.Write(".sidenav");
            htmlWriter.Write("{");
            htmlWriter.Write("\tbackground-color:" + "#eef1f4;");
            htmlWriter.Write("\tborder-right:#cedfff solid 1px;");
            htmlWriter.Write("\tmargin-left:-250px;");
            htmlWriter.Write("\tpadding:0;");
            htmlWriter.Write("\tposition:fixed;");
            htmlWriter.Write("\twidth:250px;");
            htmlWriter.Write("\tz-index:1000;");
            htmlWriter.Write("\t" + " overflow: auto;");
            htmlWriter.Write("}");
            htmlWriter.Write("");
            htmlWriter.Write(".panel-heading");
            htmlWriter.Write("{");
            htmlWriter.Write("\tfont-size:" + "1.5em;");
            htmlWriter.Write("\tfont-weight:700;");
            htmlWriter.Write("\tpadding-left:1px;");
            htmlWriter.Write("}");
            htmlWriter.Write("");
            htmlWriter.Write(".panel-description");
            htmlWriter.Write("{");
            htmlWriter.Write("\tpadding:0px 15px;");
            htmlWriter.Write("}");
            htmlWriter.Write("");
            htmlWriter.Write(".panel-duration");
            htmlWriter.Write("{");
            htmlWriter.Write("\tpadding:0px 15px;");
            htmlWriter.Write("}");
            htmlWriter.Write("");
            htmlWriter.Write(".table-bordered");
            htmlWriter.Write("{");
            htmlWriter.Write("\tborder-color:" + ".table-bordered;");
            htmlWriter.Write("}");
            htmlWriter.Write("");
            htmlWriter.Write("table thead tr th");
            htmlWriter.Write("{");
            htmlWriter.Write("\tbackground-color:" + "#E6E6E6;");
            htmlWriter.Write("}");
            htmlWriter.Write("");
            htmlWriter.Write("ul.dynatree-container");
            htmlWriter.Write("{");
            htmlWriter.Write("\tbackground:" + "inherit;");
            htmlWriter.Write("\tborder:none;");
            htmlWriter.Write("}");
            htmlWriter.Write("");
            htmlWriter.Write("ul.dynatree-container a");
            htmlWriter.Write("{");
            htmlWriter.Write("\tborder:" + "none" + ";");
            htmlWriter.Write("}");
            htmlWriter.Write("");
            htmlWriter.Write("span.dynatree-active a,ul.dynatree-container a:focus,span.dynatree-focused a:link");
            htmlWriter.Write("{");
            htmlWriter.Write("\tbackground-color:" + "#93b5e2" + ";");
            htmlWriter.Write("}");
            htmlWriter.Write("    /" + "* Remove the navbar's default margin-bottom and rounded borders */ ");
            htmlWriter.Write("    .navbar {");
            htmlWriter.Write("      margin-bottom: " + "0" + ";");
            htmlWriter.Write("      border-radius: " + "0" + ";");
            htmlWriter.Write("    }");
            htmlWriter.Write("    ");
            htmlWriter.Write("    /" + "* Set height of the grid so .sidenav can be 100% (adjust as needed) */");
            htmlWriter.Write("    .row.content {height: " + "900px;  background-color: white;}");
            htmlWriter.Write("    ");
            htmlWriter.Write("    /" + "* Set gray background color and 100% height */");
            htmlWriter.Write("    .sidenav {");
            htmlWriter.Write("      padding-top: " + "20px;");
            htmlWriter.Write("      background-color: " + "#f1f1f1;");
            htmlWriter.Write("      height: " + "100%;");
            htmlWriter.Write("    }");
            htmlWriter.Write("    ");
            htmlWriter.Write("    /" + "* Set black background color, white text and some padding */");
            htmlWriter.Write("    footer {");
            htmlWriter.Write("      background-color: #" + "555;");
            htmlWriter.Write("      color: white;");
            htmlWriter.Write("      padding: " + "15px;");
            htmlWriter.Write("    }");
            htmlWriter.Write("    ");
            // Targets links inside tree nodes given the "nick" class, which CreateTreeBranch sets
            // for failed tasks, and shows them in red.
            htmlWriter.Write("\tspan.nick a" + " { color: red !important;}");
            htmlWriter.Write(".ui-jqgrid tr.jqgrow td");
            htmlWriter.Write("{           ");
            htmlWriter.Write("    word-wrap: " + "break-word" + "; /" + "* IE 5.5+ and CSS3 */");
            htmlWriter.Write("    white-space: pre-wrap; /" + "* CSS3 */");
            htmlWriter.Write("    white-space: -pre-wrap; /" + "* Opera 4-6 */");
            htmlWriter.Write("    white-space: -o-pre-wrap; /" + "* Opera 7 */");
            htmlWriter.Write("    white-space: " + "normal" + " !important;");
            htmlWriter.Write("    height: " + "auto;");
            htmlWriter.Write("    vertical-align: " + "text-top;");
            htmlWriter.Write("    padding-top: " + "2px;");
            htmlWriter.Write("    padding-bottom: " + "3px;");
            htmlWriter.Write("}");

            htmlWriter.Write("  </style>");
            htmlWriter.Write("  ");
            // This script wires the page up: a scroll handler, js_Load for onload, and a ready
            // handler that sets up the View All button and the tree.
            htmlWriter.Write("<script type=\"" + "text/javascript" + "\">");
            htmlWriter.Write("    $(window).scroll(" + "function" + " () {");
            htmlWriter.Write("        if" + " ($(this).scrollTop() > 100) {");
            htmlWriter.Write("            $('.scrollup').fadeIn();");
            htmlWriter.Write("        } else {");
            htmlWriter.Write("            $('.scrollup').fadeOut();");
            htmlWriter.Write("        }");
            htmlWriter.Write("    });");
            htmlWriter.Write("\t function js_Load()");
            htmlWriter.Write("\t\t" + " {");
            htmlWriter.Write("\t\t document.body.style.visibility=" + "'visible'" + ";");
            htmlWriter.Write("       var imageSource = $(\"" + "#dynatree_icons_gif" + "\").attr(\"" + "src" + "\");");
            htmlWriter.Write("$(\"span.dynatree-empty,span.dynatree-vline,span.dynatree-connector,span.dynatree-expander,span.dynatree-icon,span.dynatree-checkbox,span.dynatree-radio,span.dynatree-drag-helper-img,#dynatree-drop-marker\");");
            htmlWriter.Write("\t\t" + " }");
            htmlWriter.Write("$(function() {");
            // View All shows every child div of #contents and deactivates every tree node, so
            // clicking that node again counts as a new activation.
            htmlWriter.Write("$('#btnViewAll').on('click'" + ", function (e) {");
            htmlWriter.Write("");
            htmlWriter.Write("");
            htmlWriter.Write("     $('#contents>div').show();");
            htmlWriter.Write("");
            htmlWriter.Write("\t\t\t\t$(\"#tree\").dynatree(\"getRoot\").visit(function(node){");
            htmlWriter.Write("\t\t\t");
            htmlWriter.Write("\t\t\t\t\tnode.deactivate();");
            htmlWriter.Write("\t\t\t    });");
            htmlWriter.Write("});");
            // On activation, a folder node hides all tables and shows the class built from each
            // child's title. A leaf node hides every other table, shows its own class and scrolls
            // to the top over 600 ms. For example, the title "FlexApp Virtualization Information"
            // becomes the selector ".FlexAppVirtualizationInformation".
            htmlWriter.Write("  $(\"#tree\").dynatree({");
            htmlWriter.Write("                onActivate: function(node) {");
            htmlWriter.Write("\t\t\t");
            htmlWriter.Write("\t\t\t\t    if" + " (node.data.isFolder) {");
            htmlWriter.Write("\t\t\t\t\t\t  $('#contents>div').hide();");
            htmlWriter.Write("    for (var i = 0; i < node.childList.length; i++) {");
            htmlWriter.Write("\t       var resultId = \"" + ".\" + node.childList[i].data.title;");
            htmlWriter.Write("                    resultId = resultId.replace(/\\s/g, '');");
            htmlWriter.Write("\t\t\t\t\t");
            htmlWriter.Write("\t\t\t\t\t      ");
            htmlWriter.Write("        $(resultId).show();");
            htmlWriter.Write("    }");
            htmlWriter.Write("}");
            htmlWriter.Write("else");
            htmlWriter.Write("{");
            htmlWriter.Write("\t\t\t\t");
            htmlWriter.Write("                    var resultId = \"" + ".\" " + "+ node.data.title;");
            htmlWriter.Write("                    resultId = resultId.replace(/\\s/g, '');");
            htmlWriter.Write("                    $('#contents>div').not(resultId).hide();");
            htmlWriter.Write("                    $(resultId).show();");
            htmlWriter.Write("   $(\"html, body\").animate({");
            htmlWriter.Write("            scrollTop: 0");
            htmlWriter.Write("        }, 600);");
            htmlWriter.Write("\t\t\t\t\t}");
            htmlWriter.Write("                },");
            htmlWriter.Write("\t");
            htmlWriter.Write(" ");
            htmlWriter.Write("    children: [");
            // Inserted verbatim, so the caller must supply valid JavaScript for the array's
            // elements.
            htmlWriter.Write(tree);
            htmlWriter.Write("\t]");
            htmlWriter.Write("  });");
            htmlWriter.Write("});");
            htmlWriter.Write("</script>");
            htmlWriter.Write("</body>");
            htmlWriter.Write("</html>");
            return stringWriter.ToString();
        }

        /// <summary>
        /// Sorts by Sequence in the same way as GenerateHtmlReport, so tree leaves appear in the
        /// same order as the tables. Each leaf's title is the untrimmed task name, which still
        /// matches because the page script removes all whitespace.
        /// </summary>
        public static List<TreeItem> CreateTreeBranch(TaskGroup tg)
        {
            List<TreeItem> items = new List<TreeItem>();
            foreach (TaskResult task in tg.Tasks.OrderBy(x => { return x.Sequence; }))
            {
                TreeItem item = new TreeItem();
                item.isFolder = false;
                item.title = task.Name;
                if (!task.Passed)
                    item.addClass = "nick";

                items.Add(item);
            }
            return items;
        }
    }

    /// <summary>
    /// Property names are in lowercase to match dynatree node options (title, isFolder, addClass
    /// and children).
    /// </summary>
    public class TreeItem
    {
        public TreeItem()
        {
            // Starts children as an empty list, so a new item never has a null children list.
            children = new List<FolderChild>();
        }

        public string title { get; set; }
        /// <summary>
        /// Nullable, so an item can leave isFolder unset; CreateTreeBranch always sets it to false.
        /// </summary>
        public bool? isFolder { get; set; }

        public string addClass { get; set; }

        public List<FolderChild> children { get; set; }

        public Category category { get; set; }
    }
}
