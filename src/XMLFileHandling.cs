/*
 * Builds one XML document for a report out of several HTML inputs parsed with HtmlAgilityPack: one
 * AWR page per node, a db_info page, a disk usage page, a cluster_info page when there are several
 * nodes, an optional backup info page, a pipe-separated crs_stat text file, and values from a
 * Properties config. writeXML is the entry point. It loads the files, derives the standby, ASM and
 * release facts into static fields and config, runs validationCheck, and then writeReportXML
 * appends the sections under a "Report" root in a fixed order and saves the result. All state is
 * static and shared between methods: the XmlDocument, the HTML cursor currentNode that locator
 * code moves and getTableItemValue reads from, the contentNode section that the write helpers
 * append to, and the sectionIndex counter used for ids. Table and heading positions are hard-coded
 * per release and role. Each lookup then searches a window around the expected index for a cell or
 * heading with the expected text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using HtmlAgilityPack;

namespace XSLTWordDocument
{
    /// <summary>
    /// Holds only static members, so every call in a run shares one document, one cursor and one
    /// set of loaded inputs.
    /// </summary>
    class XMLFileHandling
    {
        /// <summary>
        /// The single XmlDocument that every element and text node is created in. writeXML adds the
        /// declaration and the Report root to it, and writeReportXML saves it.
        /// </summary>
        private static XmlDocument doc = new XmlDocument();       
        /// <summary>
        /// The db_info page. Several methods read it: general properties, backup sets, index,
        /// account and profile tables, instance roles and the ASM table.
        /// </summary>
        private static HtmlAgilityPack.HtmlDocument inputDBInfo;
        private static HtmlAgilityPack.HtmlDocument inputClusterInfo;
        private static HtmlAgilityPack.HtmlDocument inputDiskUsageInfo;
        /// <summary>
        /// Stays null when the backup info file is missing. createXMLForBackupSet then reads backup
        /// sets only from db_info.
        /// </summary>
        private static HtmlAgilityPack.HtmlDocument inputBackupInfo;
        /// <summary>
        /// One parsed AWR page per node, where node i is at index i - 1. writeXML creates a new
        /// list for each call, and loadFiles fills it.
        /// </summary>
        private static List<HtmlAgilityPack.HtmlDocument> inputAwr;
        /// <summary>
        /// SQL ids taken from the top SQL tables of every node. createXMLForSqlList removes an id
        /// once it has written it, so each id is written at most once across all nodes.
        /// </summary>
        private static List<string> sqlIdList = new List<string>();
        /// <summary>
        /// Names of backup sets already written. Rows with a name already in this list are skipped,
        /// so a set seen in db_info is not repeated from the backup info tables.
        /// </summary>
        private static List<string> backupSetList = new List<string>();
        /// <summary>
        /// Shared cursor into the current HTML document. Callers position it on or before a table,
        /// and getTableItemValue and the table walkers move it forward from there.
        /// </summary>
        private static HtmlAgilityPack.HtmlNode currentNode;
        private static XmlNode rootNode;
        /// <summary>
        /// The section element currently being filled. Each create method reassigns it before
        /// appending, and the write helpers append their results to it.
        /// </summary>
        private static XmlNode contentNode;
        /// <summary>
        /// Section counter that becomes a two-digit id prefix, for example 1 gives "01" and 9 gives
        /// "09". It is shared by the AWR and disk usage code, so call order decides the ids.
        /// </summary>
        private static int sectionIndex = 1;
        /// <summary>
        /// Node count parsed from the database.nodes config key in writeXML. Every per-node loop
        /// runs from 1 to this value.
        /// </summary>
        private static int nodes;
        private static Properties config;
        private static String rootPath;
        /// <summary>
        /// First two characters of the database version, for example "11". The AWR layouts and SQL
        /// id column positions are chosen by comparing it to "11".
        /// </summary>
        private static String release = null;
        /// <summary>
        /// Set to "yes" or "no" from the role cell of db_info. It selects which AWR tables hold the
        /// name, release and creation time.
        /// </summary>
        private static String isStandby = null;
        private static String isASM = null;
        /*===============================================================================================*/
        private static void awr10gPreProcessing(String fileName) {
            // Rewrites the AWR file on disk before parsing. The file is read whole, and all four
            // spellings of the li opening tag with class awr are removed: upper or lower case,
            // with quoted or unquoted attribute. The change persists in the file for later runs.
            String value = System.IO.File.ReadAllText(fileName);

            // Only opening tags are removed, and their matching closing tags are left in place.
            // Replace is exact and case-sensitive, which is why each spelling needs its own call.
            value = value.Replace("<LI class='awr'>", "");
            value = value.Replace("<li class='awr'>", "");
            value = value.Replace("<LI class=awr>", "");
            value = value.Replace("<li class=awr>", "");

            System.IO.File.WriteAllText(fileName, value);
        }
        /*===============================================================================================*/
        private static string convertSpecialChar(string input) {
            // Cleans cell text in this order: &quot; becomes a double quote, &#160; and &nbsp; are
            // dropped, &gt; and &lt; become angle brackets, newlines are removed, and the result
            // is trimmed. For example "&nbsp; 1,024&#160;\n" becomes "1,024". Because newlines are
            // removed, callers that need line breaks must split before calling this.
            return input.Replace("&quot;", "\"").Replace("&#160;", "").Replace("&gt;", ">").Replace("&lt;", "<").Replace("\n", "").Replace("&nbsp;", "").Trim();
        }
        /*===============================================================================================*/
        private static XmlNode readTextFiles(String path, String nodeId)
        {
            // lines stays null when the file is missing. In that case the method still returns an
            // empty CRS_STAT element instead of failing.
            String[] lines = null;
            try
            {
                lines = System.IO.File.ReadAllLines(path);
                // The first two lines are treated as a header. With two or fewer lines there are
                // no data rows, and only a message is printed.
                if (lines.Count() <= 2)
                {
                    Console.Out.WriteLine("crs_stat file seem to be empty!");
                }
            }
            catch (FileNotFoundException) {
                Console.Out.WriteLine("Error loading crs_stat file!");
            }
            
            // This local shadows the static contentNode, so building CRS_STAT does not change the
            // section that other helpers append to.
            XmlNode contentNode = doc.CreateElement("CRS_STAT");

            if (lines != null)
            {

                int count = 1;
                foreach (String line in lines)
                {
                    if (count > 2)
                    {
                        XmlNode rowNode = doc.CreateElement("row");

                        XmlAttribute rowAttribute = doc.CreateAttribute("id");
                        // Row id is nodeId plus the data row number. For example, nodeId "0006"
                        // and the third file line give "00061".
                        rowAttribute.Value = nodeId + (count - 2).ToString();
                        rowNode.Attributes.Append(rowAttribute);
                        contentNode.AppendChild(rowNode);

                        // Each line is split on '|', and each field becomes column1, column2 and
                        // so on, trimmed. For example "ora.db | ONLINE" gives column1 "ora.db" and
                        // column2 "ONLINE". A line without '|' gives a single column1.
                        String[] data = line.Split('|');
                        int innerCount = 1;
                        foreach (String item in data)
                        {
                            XmlNode columnNode = doc.CreateElement("column" + innerCount);
                            columnNode.AppendChild(doc.CreateTextNode(item.Trim()));
                            rowNode.AppendChild(columnNode);
                            innerCount++;
                        }
                    }
                    count++;
                }
            }
            return contentNode;
        }
        /*===============================================================================================*/
        public static String getDatabaseRelease(String databaseRole)
        {
            // The release is read from the first node's AWR: the first table for a primary
            // database and the second table for a standby.
            if (databaseRole.Equals("primary"))
            {
                currentNode = inputAwr[0].DocumentNode.SelectSingleNode("//table[1]");
            }
            else
            {
                currentNode = inputAwr[0].DocumentNode.SelectSingleNode("//table[2]");
            }
            if (currentNode.Name != "table")
            {
                return null;
            }
            HtmlAgilityPack.HtmlNode headerRow = currentNode.Descendants("tr").FirstOrDefault();
            HtmlAgilityPack.HtmlNode currentCheckingColumn = headerRow;
            Int32 position;
            if (databaseRole.Equals("primary"))
            {
                // Expected position of the "Release" header among the th cells of the first row:
                // fifth for primary and fourth for standby.
                position = 5;
            }
            else
            {
                position = 4;
            }

            if (headerRow == null)
            {
                return null;
            }
            // Starts at the expected th and walks NextSibling until a header reads "Release".
            // Position is incremented once for each sibling node visited, text nodes included. The
            // same position is then used to pick the td in the data row.
            currentCheckingColumn = headerRow.Descendants("th").Skip(position - 1).FirstOrDefault();
            while (currentCheckingColumn != null && !convertSpecialChar(currentCheckingColumn.InnerText).Equals("Release"))
            {
                currentCheckingColumn = currentCheckingColumn.NextSibling;
                position++;
            }

            // Returns null only when no "Release" header was found and the walk has moved past
            // position 6. setGeneralDatabaseProperties then falls back to config or to "11".
            if (currentCheckingColumn == null && position > 6)
            {
                return null;
            }

            // The value comes from the second tr, which is the first data row, at the td with the
            // same position as the header. Its cleaned text is what setGeneralDatabaseProperties
            // cuts to two characters.
            HtmlAgilityPack.HtmlNode dataRow = currentNode.Descendants("tr").Skip(1).FirstOrDefault();
            HtmlAgilityPack.HtmlNode dataCell = dataRow.Descendants("td").Skip(position - 1).FirstOrDefault();
            return convertSpecialChar(dataCell.InnerText);
        }
        /*===============================================================================================*/
        private static String getTableItemValue(String tableType, int row, int column)
        {
            // Precondition: the caller has set currentNode on a table, or on an element before
            // one. The cursor moves forward through siblings until it reaches a table or tbody,
            // and it stays there for the next call.
            while (currentNode.Name != "table" && currentNode.Name != "tbody")
            {
                currentNode = currentNode.NextSibling;
            }

            // row is 1-based and counts the tr elements inside the table.
            HtmlAgilityPack.HtmlNode currentTableRow = currentNode.Descendants("tr").Skip(row - 1).FirstOrDefault();
            // For WithHeader tables, row 1 means the first row after the header. The code steps
            // from the row-th tr to the next tr sibling. For example, row 1 skips the header tr
            // and lands on the first data tr.
            if (tableType.ToUpper() == "WITHHEADER")
            {
                currentTableRow = currentTableRow.NextSibling;
                while (currentTableRow.Name != "tr")
                {
                    currentTableRow = currentTableRow.NextSibling;
                }
            }

            HtmlAgilityPack.HtmlNode currentTableCell = currentTableRow;
            while (currentTableRow != null)
            {
                // Takes the column-th td of the row. If the row has fewer cells, the loop moves to
                // following sibling rows until one has that many, so the value can come from a
                // later row.
                currentTableCell = currentTableRow.Descendants("td").Skip(column - 1).FirstOrDefault();
                while (currentTableCell != null)
                {
                    if (currentTableCell.Name == "td")
                    {
                        break;
                    }
                    else
                    {
                        currentTableCell = currentTableCell.NextSibling;
                    }
                }

                if (currentTableCell != null && currentTableCell.Name == "td")
                {
                    break;
                }
                else
                {
                    currentTableRow = currentTableRow.NextSibling;
                }
            }
            // Returns the cleaned text of the cell that was found. setGeneralDatabaseProperties
            // and validationCheck depend on this for the size, role, name and AWR time values.
            return convertSpecialChar(currentTableCell.InnerText);
        }
        /*===============================================================================================*/
        private static XmlNode createXMLFromTableByTag(HtmlAgilityPack.HtmlDocument document, String elementName, String elementId, String elementType, String expectedIndex, String expectedValue, int fromRow, int fromColumn, int toRow, int toColumn)
        {
            // Finds the heading, for example an h3, whose text equals expectedValue at or near
            // expectedIndex. null means the heading is absent, and the method returns null so the
            // caller appends nothing.
            String correctTagIndex = getCorrectTagOrderInAWR(document, elementType, expectedIndex, expectedValue);
            if (correctTagIndex == null)
            {
                return null;
            }
            XmlNode contentNode = doc.CreateElement(elementName);
            XmlAttribute attElementId = doc.CreateAttribute("id");
            attElementId.Value = elementId;
            contentNode.Attributes.Append(attElementId);
            // Selects the tr elements that are direct children of the first table following the
            // heading. Rows inside a tbody are not matched by this path.
            HtmlNodeCollection tableRows = document.DocumentNode.SelectNodes("//" + elementType + "[" + correctTagIndex + "]/following-sibling::table[1]/tr");
            int lastRow = tableRows.Count;
            // Rows run from fromRow to toRow, capped at the table's last row, and toRow 0 means
            // through the last row. For example, fromRow 2 and toRow 4 on a 10-row table give rows
            // 2, 3 and 4, while a 3-row table gives rows 2 and 3.
            for (int i = fromRow; i <= (toRow == 0 ? lastRow : Math.Min(lastRow, toRow)); i++)
            {
                XmlNode rowNode = doc.CreateElement("row");
                XmlAttribute att = doc.CreateAttribute("id");
                // Row id is elementId plus the source row number. For example, section "04" and
                // row 2 give "042". Ids keep the table's own numbering rather than starting at 1.
                att.Value = elementId + i;
                rowNode.Attributes.Append(att);
                contentNode.AppendChild(rowNode);
                // Columns keep their source numbers as element names. For example, fromColumn 1
                // and toColumn 9 produce column1 to column9 in each row.
                for (int j = fromColumn; j <= toColumn; j++)
                {
                    String value = convertSpecialChar(tableRows[i-1].SelectSingleNode(".//td[" + j + "]").InnerText);
                    XmlNode columnNode = doc.CreateElement("column" + j);
                    // Cells from the cluster info document become contentline children, one for
                    // each non-blank line. Cells from any other document get a single text node.
                    if (document.Equals(inputClusterInfo))
                    {
                        String[] lines = value.Split('\n');
                        foreach (String line in lines)
                        {
                            if (!convertSpecialChar(line).Equals(""))
                            {
                                XmlNode contentLineNode = doc.CreateElement("contentline");
                                contentLineNode.AppendChild(doc.CreateTextNode(convertSpecialChar(line)));
                                columnNode.AppendChild(contentLineNode);
                            }
                        }
                    }
                    else
                    {
                        columnNode.AppendChild(doc.CreateTextNode(convertSpecialChar(value)));
                    }
                    rowNode.AppendChild(columnNode);

                }
            }
            return contentNode;
        }
        /*===============================================================================================*/
        private static XmlNode createXMLFromTableForStandby(String tableType, String elementName, String expectedText, String elementId, int node, String elementType, String sourceItemIndex, int numOfRows, int numOfColumn)
        {
            // Used for release 11 standby AWR pages. The section heading is found by text among
            // elements of elementType, and a data record can span several tr rows. Unlike the
            // other builders, it returns an empty element rather than null when the heading is not
            // found.
            XmlNode contentNode = doc.CreateElement(elementName);

            XmlAttribute attElementId = doc.CreateAttribute("id");
            attElementId.Value = elementId;
            contentNode.Attributes.Append(attElementId);

            // Starts with the sourceItemIndex-th element of elementType in the node's AWR, counted
            // in document order and 1-based.
            currentNode = inputAwr[node - 1].DocumentNode.Descendants(elementType).Skip(int.Parse(sourceItemIndex)-1).FirstOrDefault();
            int beginIndex = int.Parse(sourceItemIndex);
            // If that element's cleaned text does not start with expectedText, the method scans
            // indexes from sourceItemIndex - 20 (minimum 0) up to sourceItemIndex + 19. beginIndex
            // ends on the first match. An index of 0 acts like 1, because Skip(-1) skips nothing.
            if (!convertSpecialChar(currentNode.InnerText).StartsWith(expectedText))
            {
                beginIndex = Math.Max(int.Parse(sourceItemIndex) - 20, 0);
                while (beginIndex < int.Parse(sourceItemIndex) + 20)
                {
                    currentNode = inputAwr[node - 1].DocumentNode.Descendants(elementType).Skip(beginIndex - 1).FirstOrDefault();
                    if (convertSpecialChar(currentNode.InnerText).StartsWith(expectedText))
                    {
                        break;
                    }
                    beginIndex++;
                }
                // If nothing in the 40-element window matches, the section stays empty but still
                // carries its id attribute.
                if (!convertSpecialChar(currentNode.InnerText).StartsWith(expectedText))
                {
                    return contentNode;
                }
            }

            int count = 1;
            // Skip(beginIndex) takes the element after the matched one in document order, which
            // may be nested inside it. The cursor then walks siblings to the first table or tbody,
            // which holds the data.
            currentNode = inputAwr[node - 1].DocumentNode.Descendants(elementType).Skip(beginIndex).FirstOrDefault();
            while (currentNode.Name != "table" && currentNode.Name != "tbody")
            {
                currentNode = currentNode.NextSibling;
            }

            // setup row count: datarow defined by row must have all numOfColumn tds; meanwhile some tds span to many rows and each row may have multi datastr in one column
            // deal: header row detection, each datarow containing multi row, find number of last column th (some headercolumn may span some rows)
            // first row can be some td allign right

            HtmlAgilityPack.HtmlNode currentTableRow = currentNode.Descendants("tr").FirstOrDefault();
            HtmlAgilityPack.HtmlNode currentTableCell = currentTableRow;
            // A data table with no tr at all gives an empty section.
            if (currentTableRow == null) {
                return contentNode;
            }

            // With a header, the cursor steps from the first tr to its next sibling. That sibling
            // may be a text node, which the main loop skips because it contains no td.
            if (tableType.ToUpper() == "WITHHEADER")
            {
                while (currentTableRow != null && currentTableRow.Name != "tr")
                {
                    currentTableRow = currentTableRow.NextSibling;
                }
                currentTableRow = currentTableRow.NextSibling;
            }

            XmlNode rowNode = null;
            XmlNode columnNode = null;
            Boolean isMatch = false;
            int rowIndex = 0;
            // Holds the last column of the current record. A record's last column can continue
            // over following rows, and those pieces are joined here before the column is written.
            String dataString = "";
            currentTableCell = currentTableRow;
            // rowIndex counts records, not tr elements. The loop ends when the table runs out or
            // when a record beyond numOfRows begins.
            while (currentTableRow != null && rowIndex <= numOfRows)
            {
                for (int i = 1; i <= numOfColumn; i++)
                {
                    while (currentTableRow != null)
                    {
                        // Finding the i-th td moves currentTableRow forward past rows that have
                        // fewer cells. Because of this, the columns of one record can come from
                        // different tr elements.
                        currentTableCell = currentTableRow.Descendants("td").Skip(i - 1).FirstOrDefault();
                        while (currentTableCell != null)
                        {
                            if (currentTableCell.Name == "td")
                            {
                                break;
                            }
                            else
                            {
                                currentTableCell = currentTableCell.NextSibling;
                            }
                        }

                        if (currentTableCell != null && currentTableCell.Name == "td")
                        {
                            break;
                        }
                        else
                        {
                            currentTableRow = currentTableRow.NextSibling;
                        }
                    }

                    if (currentTableCell != null)
                    {
                        if (i == 1)
                        {
                            // A non-blank first cell starts a new record. A blank first cell marks
                            // a continuation row that only adds to the last column.
                            if (!(convertSpecialChar(currentTableCell.InnerText).Trim().Equals("")))
                            {
                                // Before a new record starts, the previous record's buffered last
                                // column is written out. count > 1 means at least one row was
                                // processed before this one.
                                if (count > 1)
                                {
                                    columnNode = doc.CreateElement("column" + numOfColumn);
                                    rowNode.AppendChild(columnNode);
                                    columnNode.AppendChild(doc.CreateTextNode(dataString));
                                }
                                isMatch = true;
                                rowIndex++;
                                // When record numOfRows + 1 starts, its predecessor has just been
                                // flushed, so the method stops without creating a row. For
                                // example, with numOfRows 3, records 1 to 3 are written and the
                                // fourth only triggers the flush.
                                if (rowIndex > numOfRows) {
                                    break;
                                }
                                rowNode = doc.CreateElement("row");
                                XmlAttribute rowAttribute = doc.CreateAttribute("id");
                                // The row id uses count, which counts tr iterations, so ids can
                                // skip numbers. For example, with elementId "0104", records
                                // starting at the first and third rows get "01041" and "01043".
                                rowAttribute.Value = elementId + count;
                                rowNode.Attributes.Append(rowAttribute);
                                contentNode.AppendChild(rowNode);
                            }
                            else
                            {
                                isMatch = false;
                                // On a continuation row, the loop jumps so the next iteration
                                // reads only the last column. For example, with numOfColumn 8, i
                                // becomes 7 and then 8.
                                i = numOfColumn - 1;
                            }

                        }
                        if (isMatch)
                        {
                            // Columns 1 to numOfColumn - 1 are written at once. The last column is
                            // only buffered, because continuation rows may still add to it.
                            if (i != numOfColumn)
                            {
                                columnNode = doc.CreateElement("column" + i);
                                rowNode.AppendChild(columnNode);
                                columnNode.AppendChild(doc.CreateTextNode(convertSpecialChar(currentTableCell.InnerText)));
                            }
                            else
                            {
                                dataString = convertSpecialChar(currentTableCell.InnerText);
                            }
                        }
                        else
                        {
                            // A continuation row's last cell is appended to the buffer, separated
                            // by a space.
                            if (i == numOfColumn)
                            {
                                dataString = dataString + " " + convertSpecialChar(currentTableCell.InnerText);
                            }
                        }

                    }
                }
                // count rises once per outer pass, and the cursor then moves to the next tr
                // sibling, skipping text nodes between rows.
                count++;
                if (currentTableRow != null)
                {
                    currentTableRow = currentTableRow.NextSibling;
                    while (currentTableRow != null && currentTableRow.Name != "tr")
                    {
                        currentTableRow = currentTableRow.NextSibling;
                    }
                }
            }

            // Flushes the buffered last column of the final record when the table ended before a
            // record past the limit began.
            if (count > 1 && rowIndex <= numOfRows ) {
                columnNode = doc.CreateElement("column" + numOfColumn);
                rowNode.AppendChild(columnNode);
                columnNode.AppendChild(doc.CreateTextNode(dataString));
            }
            return contentNode;
        }


        /*===============================================================================================*/
        private static void writeXMLForTagNotTable(String elementName, String elementId, String elementType, int nodes, String expectedIndex, String expectedValue, int fromRow, int fromColumn, int toRow, int toColumn)
        {
            // Runs the heading-located builder once for each node's AWR. Every node's element gets
            // the same elementId, so row ids repeat across nodes.
            for (int i = 1; i <= nodes; i++)
            {
                XmlNode node = createXMLFromTableByTag(inputAwr[i - 1], elementName, elementId, elementType, expectedIndex, expectedValue, fromRow, fromColumn, toRow, toColumn);
                if (node != null) contentNode.AppendChild(node);
            }
        }
        /*===============================================================================================*/
        private static void writeXMLForTableType(String elementName, String elementId, String tableHeaderType, int nodes, String expectedTableIndex, int expectedCellRow, int expectedCellColumn, String expectedCellValue, int fromRow, int fromColumn, int toRow, int toColumn)
        {
            // Runs the table-located builder for each node's AWR, with the same elementId for
            // every node.
            for (int i = 1; i <= nodes; i++)
            {
                // A table not found gives null and adds nothing.
                XmlNode node = createXMLFromTableNew(inputAwr[i - 1], elementName, elementId, tableHeaderType, expectedTableIndex, expectedCellRow, expectedCellColumn, expectedCellValue, fromRow, fromColumn, toRow, toColumn);
                if (node != null) contentNode.AppendChild(node);
            }
        }
        /*===============================================================================================*/
        private static void writeXMLForNodesForStandby(String tableType, String elementName, String expectedText, String elementId, int nodes, String elementType, String sourceItemIndex, int numOfRows, int numOfColumn)
        {
            for (int i = 1; i <= nodes; i++)
            {
                // The id is the two-digit node number followed by the section id. For example,
                // node 2 and section "05" give "0205". The builder never returns null, so an
                // element is appended for every node, possibly empty.
                contentNode.AppendChild(createXMLFromTableForStandby(tableType, elementName, expectedText, i.ToString().PadLeft(2, '0') + elementId, i, elementType, sourceItemIndex, numOfRows, numOfColumn));
            }
        }
        /*===============================================================================================*/
        private static void fetchSqlIdListNew(HtmlAgilityPack.HtmlDocument document, String elementType, String expectedIndex, String expectedValue, int numOfRows, int column)
        {
            // Row 1 is the header, so reading starts at row 2 and takes rows up to numOfRows. The
            // callers pass 3, which adds two ids per table.
            int rowCount = 2;
            // Release 11 pages use XPath on the rows of the first table following the heading.
            // Other releases walk siblings from the heading to the table instead. The branch reads
            // the static release field.
            if (release == "11") {
                // Parse for well-formed AWR document
                String correctTagIndex = getCorrectTagOrderInAWR(document, elementType, expectedIndex, expectedValue);
                if (correctTagIndex == null)
                {
                    return;
                }
                while (rowCount <= numOfRows)
                {
                    // Ids on this path are cleaned with convertSpecialChar before they are stored.
                    String value = convertSpecialChar(document.DocumentNode.SelectSingleNode("//" + elementType + "[" + correctTagIndex + "]/following-sibling::table[1]/tr[" + rowCount + "]/td[" + column + "]").InnerText);
                    sqlIdList.Add(value);
                    rowCount++;
                }
            } 
            else {
                // Parse for bogus AWR document (interlace structured)
                String correctTagIndex = getCorrectTagOrderInAWR(document, elementType, expectedIndex, expectedValue);
                if (correctTagIndex == null) {
                    return;
                }
                // The heading is taken by its position among elements of elementType, and the
                // cursor then walks siblings until it reaches a table.
                currentNode = document.DocumentNode.Descendants(elementType).Skip(int.Parse(correctTagIndex) - 1).FirstOrDefault();
                while (currentNode.Name != "table") {
                    currentNode = currentNode.NextSibling;
                }
                if (currentNode == null) return;

                while (rowCount <= numOfRows)
                {            
                    // On this path the raw InnerText is stored, without cleaning.
                    // createXMLForSqlList compares the raw cell text against the list.
                    String value = currentNode.SelectSingleNode(".//tr[" + rowCount + "]/td[" + column + "]").InnerText;
                    sqlIdList.Add(value);
                    rowCount++;
                }
            }

        }
        /*===============================================================================================*/
        private static XmlNode createXMLFromTableNew(HtmlAgilityPack.HtmlDocument document, String elementName, String elementId, String tableHeaderType, String expectedTableIndex, int expectedCellRow, int expectedCellColumn, String expectedCellValue, int fromRow, int fromColumn, int toRow, int toColumn)
        {
            // Finds the table whose checked cell equals expectedCellValue, at or near
            // expectedTableIndex. A row or column of 0 skips the check, and the index is used as
            // given.
            String correctTableIndex = getCorrectTableOrderInAWR(document, tableHeaderType, expectedTableIndex, expectedCellRow, expectedCellColumn, expectedCellValue);
            if (correctTableIndex == null){
                return null;
            }
            XmlNode contentNode = doc.CreateElement(elementName);
            XmlAttribute attElementId = doc.CreateAttribute("id");
            attElementId.Value = elementId;
            contentNode.Attributes.Append(attElementId);
            // The rows are the direct tr children of the table chosen by //table[n]. See
            // getCorrectTableOrderInAWR for how n is counted.
            HtmlNodeCollection tableRows = document.DocumentNode.SelectNodes("//table[" + correctTableIndex + "]/tr");
            int lastRow = tableRows.Count;
            for (int i = fromRow; i <= (toRow == 0 ? lastRow : Math.Min(lastRow, toRow)); i++)
            {
                XmlNode rowNode = doc.CreateElement("row");
                XmlAttribute att = doc.CreateAttribute("id");
                att.Value = elementId + i;
                rowNode.Attributes.Append(att);
                contentNode.AppendChild(rowNode);
                for (int j = fromColumn; j <= toColumn; j++)
                {
                    // The raw text is kept until after the split, because convertSpecialChar
                    // removes newlines. For the cluster document, each line of a cell then becomes
                    // its own contentline.
                    String value = tableRows[i-1].SelectSingleNode(".//td[" + j + "]").InnerText;
                    XmlNode columnNode = doc.CreateElement("column" + j);
                    if (document.Equals(inputClusterInfo))
                    {
                        String[] lines = value.Split('\n');
                        foreach (String line in lines)
                        {
                            if (!convertSpecialChar(line).Equals(""))
                            {
                                XmlNode contentLineNode = doc.CreateElement("contentline");
                                contentLineNode.AppendChild(doc.CreateTextNode(convertSpecialChar(line)));
                                columnNode.AppendChild(contentLineNode);
                            }
                        }
                    }
                    else
                    {
                        columnNode.AppendChild(doc.CreateTextNode(convertSpecialChar(value)));
                    }
                    rowNode.AppendChild(columnNode);
                }
            }
            return contentNode;
        }
        /*===============================================================================================*/
        private static XmlNode createXMLForBackupSet(String elementName, String elementId, String elementType, int numOfRows, int numOfColumns)
        {
            // Checks again that db_info has a table near index 2 whose header's first cell reads
            // "START TIME". If not, the method returns null.
            String correctTableIndex = getCorrectTableOrderInAWR(inputDBInfo, "WithHeader", "2", 1, 1, "START TIME");
            if (correctTableIndex == null)
            {
                return null;
            }
            XmlNode contentNode = doc.CreateElement(elementName);
            XmlAttribute attElementId = doc.CreateAttribute("id");
            attElementId.Value = elementId;
            contentNode.Attributes.Append(attElementId);
            // lastRow is the number of tr children in that db_info table, header included.
            int lastRow = inputDBInfo.DocumentNode.SelectNodes("//" + elementType + "[" + correctTableIndex + "]/tr").Count;
            // Reads the option, using "No" when it is not configured. Matched as YES in any case,
            // the option keeps rows whose mode, piece, device and error cells (7 to 10) are all
            // empty. With any other value those rows are dropped.
            String ignoreNullBackupSetOption = config.get("backup.nullpiecesallow", "No");
            XmlNode rowNode;
            XmlAttribute att;
            XmlNode columnNode;
            // Writes the option back, so the config keeps a value for this key after the run.
            config.set("backup.nullpiecesallow", ignoreNullBackupSetOption);
            // Row 1 is the header, so data rows start at 2.
            for (int i = 2; i <= lastRow; i++)
            {
                String backupStatus = convertSpecialChar(inputDBInfo.DocumentNode.SelectSingleNode("//" + elementType + "[" + correctTableIndex + "]/tr[" + i + "]/td[5]").InnerText);
                // Rows whose fifth cell reads RUNNING, in any case, are never written.
                if (!backupStatus.ToUpper().Equals("RUNNING") )
                {
                    String backupMode = convertSpecialChar(inputDBInfo.DocumentNode.SelectSingleNode("//" + elementType + "[" + correctTableIndex + "]/tr[" + i + "]/td[7]").InnerText);
                    String backupPiece = convertSpecialChar(inputDBInfo.DocumentNode.SelectSingleNode("//" + elementType + "[" + correctTableIndex + "]/tr[" + i + "]/td[8]").InnerText);
                    String backupDevice = convertSpecialChar(inputDBInfo.DocumentNode.SelectSingleNode("//" + elementType + "[" + correctTableIndex + "]/tr[" + i + "]/td[9]").InnerText);
                    String backupError = convertSpecialChar(inputDBInfo.DocumentNode.SelectSingleNode("//" + elementType + "[" + correctTableIndex + "]/tr[" + i + "]/td[10]").InnerText);
                    // A row is kept if any of cells 7 to 10 has text, or if the option allows
                    // empty rows.
                    if (!(backupMode.Equals("") && backupPiece.Equals("") && backupDevice.Equals("") && backupError.Equals("") )
                        || ignoreNullBackupSetOption.ToUpper().Equals("YES") )
                    {
                        // The set name is the raw text of the first cell. Duplicates are found by
                        // exact string match against backupSetList.
                        String backupSetName = inputDBInfo.DocumentNode.SelectSingleNode("//" + elementType + "[" + correctTableIndex + "]/tr[" + i + "]/td[1]").InnerText;
                        if ( backupSetList.IndexOf(backupSetName) == -1)
                        {
                            rowNode = doc.CreateElement("row");
                            att = doc.CreateAttribute("id");
                            // The row id is elementId plus the source row number. Rows from backup
                            // info tables use the same numbering, so ids from the two sources can
                            // coincide, for example "00013" from both.
                            att.Value = elementId + i;
                            rowNode.Attributes.Append(att);
                            contentNode.AppendChild(rowNode);
                            for (int j = 1; j <= numOfColumns; j++)
                            {
                                columnNode = doc.CreateElement("column" + j);
                                String value = inputDBInfo.DocumentNode.SelectSingleNode("//" + elementType + "[" + correctTableIndex + "]/tr[" + i + "]/td[" + j + "]").InnerText;
                                columnNode.AppendChild(doc.CreateTextNode(convertSpecialChar(value)));
                                rowNode.AppendChild(columnNode);
                            }
                            backupSetList.Add(backupSetName);
                        }
                    }

                }

            }

            /*
             *  Parse backup sets in the backup info file
             * 
            */

            if ( inputBackupInfo != null) { 
                // Reads every table of the backup info page from the last to the first. Because
                // db_info was read first, its sets take precedence. Among the backup info tables,
                // a set that appears in a later table is taken from that table.
                int beginTableIndex = inputBackupInfo.DocumentNode.SelectNodes("//table").Count;
                int currentTableIndex = beginTableIndex;
                while (currentTableIndex >= 1)
                {
                    lastRow = inputBackupInfo.DocumentNode.SelectNodes("//" + elementType + "[" + currentTableIndex + "]/tr").Count;
                    // A positive numOfRows caps the last row read in each table. For example, 5
                    // gives rows 2 to 5. The caller passes 0, so every row is read.
                    if (numOfRows > 0)
                    {
                        lastRow = Math.Min(lastRow, numOfRows);
                    }
                    for (int i = 2; i <= lastRow; i++)
                    {
                        String backupStatus = convertSpecialChar(inputBackupInfo.DocumentNode.SelectSingleNode("//" + elementType + "[" + currentTableIndex + "]/tr[" + i + "]/td[5]").InnerText);
                        if (!backupStatus.ToUpper().Equals("RUNNING"))
                        {
                            String backupMode = convertSpecialChar(inputBackupInfo.DocumentNode.SelectSingleNode("//" + elementType + "[" + currentTableIndex + "]/tr[" + i + "]/td[7]").InnerText);
                            String backupPiece = convertSpecialChar(inputBackupInfo.DocumentNode.SelectSingleNode("//" + elementType + "[" + currentTableIndex + "]/tr[" + i + "]/td[8]").InnerText);
                            String backupDevice = convertSpecialChar(inputBackupInfo.DocumentNode.SelectSingleNode("//" + elementType + "[" + currentTableIndex + "]/tr[" + i + "]/td[9]").InnerText);
                            String backupError = convertSpecialChar(inputBackupInfo.DocumentNode.SelectSingleNode("//" + elementType + "[" + currentTableIndex + "]/tr[" + i + "]/td[10]").InnerText);
                            if (!(backupMode.Equals("") && backupPiece.Equals("") && backupDevice.Equals("") && backupError.Equals(""))
                                || ignoreNullBackupSetOption.ToUpper().Equals("YES"))
                            {
                                String backupSetName = inputBackupInfo.DocumentNode.SelectSingleNode("//" + elementType + "[" + currentTableIndex + "]/tr[" + i + "]/td[1]").InnerText;
                                if (backupSetList.IndexOf(backupSetName) == -1)
                                {
                                    rowNode = doc.CreateElement("row");
                                    att = doc.CreateAttribute("id");
                                    att.Value = elementId + i;
                                    rowNode.Attributes.Append(att);
                                    contentNode.AppendChild(rowNode);
                                    for (int j = 1; j <= numOfColumns; j++)
                                    {
                                        columnNode = doc.CreateElement("column" + j);
                                        String value = inputBackupInfo.DocumentNode.SelectSingleNode("//" + elementType + "[" + currentTableIndex + "]/tr[" + i + "]/td[" + j + "]").InnerText;
                                        columnNode.AppendChild(doc.CreateTextNode(convertSpecialChar(value)));
                                        rowNode.AppendChild(columnNode);
                                    }
                                    backupSetList.Add(backupSetName);
                                }
                            }
                        }
                    }
                    currentTableIndex -= 1;
                }
            }
            return contentNode;
        }
        /*===============================================================================================*/
        private static XmlNode createXMLForSqlList(String expectedValue, String elementName, String elementId, int node, String elementType, String expectedIndex)
        {
            // The id attribute is set before the heading lookup, but a missing heading returns
            // null, so no element is appended in that case.
            XmlNode contentNode = doc.CreateElement(elementName);

            XmlAttribute attElementId = doc.CreateAttribute("id");
            attElementId.Value = elementId;
            contentNode.Attributes.Append(attElementId);

            // Locates the heading by text near the expected index and positions currentNode at
            // it. If it is not found, null is returned.
            String correctTagIndex = getCorrectTagOrderInAWR(inputAwr[node - 1], elementType, expectedIndex, expectedValue);
            if (correctTagIndex == null)
            {
                return null;
            }
            // The cursor starts at the found heading and walks siblings until it reaches a table
            // or tbody, which holds the SQL texts.
            currentNode = inputAwr[node - 1].DocumentNode.Descendants(elementType).Skip(int.Parse(correctTagIndex) - 1).FirstOrDefault();
            while (currentNode.Name != "table" && currentNode.Name != "tbody")
            {
                currentNode = currentNode.NextSibling;
            }
            // Each row's first td is a SQL id and its next td is the SQL text. Only rows whose id
            // is still in sqlIdList are written.
            HtmlAgilityPack.HtmlNode currentRow = currentNode.Descendants("tr").FirstOrDefault();
            HtmlAgilityPack.HtmlNode currentCell = currentRow;
            int rowCount = 1;
            while (currentRow != null)
            {
                // Text nodes between rows are skipped. The loop ends when the siblings run out.
                while (currentRow != null && currentRow.Name != "tr")
                {
                    currentRow = currentRow.NextSibling;
                }
                if (currentRow == null)
                {
                    break;
                }
                currentCell = currentRow.Descendants("td").FirstOrDefault();
                while (currentCell != null)
                {
                    if (currentCell.Name == "td")
                    {
                        // The comparison uses raw InnerText, so an id matches only if it was
                        // stored in the same raw form.
                        if (sqlIdList.Contains(currentCell.InnerText))
                        {
                            String sqlId = currentCell.InnerText;
                            XmlNode rowNode = doc.CreateElement("row");
                            XmlAttribute attRow = doc.CreateAttribute("id");
                            // rowCount counts written rows only, so row ids are consecutive. For
                            // example, "0109" gives "01091", "01092" and so on.
                            attRow.Value = elementId + rowCount;
                            rowNode.Attributes.Append(attRow);
                            contentNode.AppendChild(rowNode);
                            XmlNode column1Node = doc.CreateElement("column1");
                            XmlAttribute attColumn1 = doc.CreateAttribute("id");
                            // Column ids add "01" or "02" to the row id. For example, row "01091"
                            // has columns "0109101" and "0109102".
                            attColumn1.Value = elementId + rowCount + "01";
                            column1Node.Attributes.Append(attColumn1);
                            column1Node.AppendChild(doc.CreateTextNode(currentCell.InnerText));
                            rowNode.AppendChild(column1Node);
                            // Moves to the next td sibling, skipping text nodes, to read the SQL
                            // text cell.
                            currentCell = currentCell.NextSibling;
                            while (currentCell != null && currentCell.Name != "td")
                            {
                                currentCell = currentCell.NextSibling;
                            }
                            XmlNode column2Node = doc.CreateElement("column2");
                            XmlAttribute attColumn2 = doc.CreateAttribute("id");
                            attColumn2.Value = elementId + rowCount + "02";
                            column2Node.Attributes.Append(attColumn2);
                            column2Node.AppendChild(doc.CreateTextNode(convertSpecialChar(currentCell.InnerText)));
                            rowNode.AppendChild(column2Node);

                            // make sure just only one record in contentNode ->  remove all exist sql_id (in manual check before to make sure that every different sql has same text)
                            while (sqlIdList.IndexOf(sqlId) != -1)
                            {
                                sqlIdList.RemoveAt(sqlIdList.IndexOf(sqlId));
                            }

                            rowCount++;
                        }
                        // Only the first td of each row is checked, whether or not it matched.
                        break;
                    }
                    else
                    {
                        currentCell = currentCell.NextSibling;
                    }
                }
                currentRow = currentRow.NextSibling;
            }
            return contentNode;
        }
        /*===============================================================================================*/
        private static void writeSqlIdXMLForNodes(String dbRelease, String elementName, String elementId, int nodes)
        {
            // The ids of all nodes are gathered before any list is written. Node 1's text list can
            // therefore include SQL that appeared only in another node's top tables, if node 1's
            // page has its text.
            sqlIdList.Clear();
            for (int i = 1; i <= nodes; i++)
            {

                // Release 11 headings are at 15, 18, 19 and 21, with the id in column 7 or 8.
                // Other releases use headings 9 to 13, with the id in column 6 or 7.
                if (dbRelease.Equals("11"))
                {
                    fetchSqlIdListNew(inputAwr[i - 1], "h3", "15", "SQL ordered by Elapsed Time", 3, 7);
                    fetchSqlIdListNew(inputAwr[i - 1], "h3", "18", "SQL ordered by Gets", 3, 8);
                    fetchSqlIdListNew(inputAwr[i - 1], "h3", "19", "SQL ordered by Reads", 3, 8);
                    fetchSqlIdListNew(inputAwr[i - 1], "h3", "21", "SQL ordered by Executions", 3, 7);
                }
                else
                {
                    fetchSqlIdListNew(inputAwr[i - 1], "h3", "9", "SQL ordered by Elapsed Time", 3, 6);
                    fetchSqlIdListNew(inputAwr[i - 1], "h3", "10", "SQL ordered by CPU Time", 3, 6);
                    fetchSqlIdListNew(inputAwr[i - 1], "h3", "11", "SQL ordered by Gets", 3, 7);
                    fetchSqlIdListNew(inputAwr[i - 1], "h3", "12", "SQL ordered by Reads", 3, 7);
                    fetchSqlIdListNew(inputAwr[i - 1], "h3", "13", "SQL ordered by Executions", 3, 6);
                }
            }

            // One SQL text section per node, with a node-prefixed id. For example, node 1 and
            // section "09" give "0109".
            for (int i = 1; i <= nodes; i++)
            {
                XmlNode node;
                if (dbRelease.Equals("11"))
                {
                    // The SQL text heading is expected near index 26 on release 11 pages and near
                    // index 17 otherwise.
                    node = createXMLForSqlList("Complete List of SQL Text", elementName, i.ToString().PadLeft(2, '0') + elementId, i, "h3", "26");
                }
                else
                {
                    node = createXMLForSqlList("Complete List of SQL Text", elementName, i.ToString().PadLeft(2, '0') + elementId, i, "h3", "17");
                }
                // A node whose AWR lacks the SQL text heading adds nothing.
                if (node != null) contentNode.AppendChild(node);
            }
        }

        /// <summary>
        /// Counts the whole months between two dates, counting the end date as a full day.
        /// createGeneralNodes uses it to find the current contract month.
        /// </summary>
        public static int GetMonthsBetween(DateTime from, DateTime to)
        {
            // The dates are swapped when given in reverse order, so the result never depends on
            // argument order.
            if (from > to) { 
                DateTime swap = from;  
                from = to; 
                to = swap;  
            }

            // Raw calendar month gap to the day after the end date. For example, 15/01 to 14/03
            // gives 2, and 15/01 to 31/03 gives 3 (to 01/04).
            DateTime dayAfterEnd = to.AddDays(1);
            int monthDiff = Math.Abs((dayAfterEnd.Year * 12 + (dayAfterEnd.Month - 1)) - (from.Year * 12 + (from.Month - 1)));

            // One month is dropped when the last month is not complete, counting the end date as
            // inclusive. 15/01 to 14/03 stays 2, because 15/03 is not after 15/03. 15/01 to 13/03
            // becomes 1, and 15/01 to 31/03 becomes 2.
            if (from.AddMonths(monthDiff) > dayAfterEnd || dayAfterEnd.Day < from.Day)
            {
                // The day test covers month-end clamping. From 31/01 to 29/04, monthDiff is 3, and
                // 31/01 plus 3 months clamps to 30/04, which is not after 30/04. Day 30 is less
                // than 31, though, so the result drops to 2.
                return monthDiff - 1;
            }

            return monthDiff;

        }
        /*===============================================================================================*/
        private static String getCorrectTableOrderInAWR(HtmlAgilityPack.HtmlDocument document, String tableHeaderType, String expectedTableIndex, int expectedCellRow, int expectedCellColumn, String expectedCellValue)
        {
            // A row or column of 0 disables the text check, and the expected index is returned
            // unchanged. The CRS, instance role and disk tables rely on this.
            if (expectedCellRow == 0 || expectedCellColumn == 0 )
                return expectedTableIndex;

            HtmlAgilityPack.HtmlNode currentNode;
            String currentValue = null;
            // When the header row is checked in a WithHeader table, the cell is a th. Otherwise it
            // is a td.
            if ( expectedCellRow == 1 && tableHeaderType.ToUpper().Equals("WITHHEADER")) {
                currentNode = document.DocumentNode.SelectSingleNode("//table[" + expectedTableIndex + "]/tr[" + expectedCellRow + "]/th[" + expectedCellColumn + "]");
            }
            else {
                currentNode = document.DocumentNode.SelectSingleNode("//table[" + expectedTableIndex + "]/tr[" + expectedCellRow + "]/td[" + expectedCellColumn + "]");
            }
            if (currentNode != null)
            {
                currentValue = currentNode.InnerText;
                if (currentValue != null && convertSpecialChar(currentValue).Equals(expectedCellValue))
                {
                    return expectedTableIndex;
                }
                // A failed match clears currentValue so that the window search below runs.
                currentValue = null;
            }

            if (currentValue == null)
            {
                // In XPath, //table[n] matches a table that is the n-th table among its parent's
                // children, and SelectSingleNode takes the first one in document order. The scan
                // tries n from index - 5 (minimum 0) to index + 4. For example, "8" tries 3 to 12
                // in ascending order, and the first match wins.
                int currentTableIndex = Math.Max(int.Parse(expectedTableIndex) - 5, 0);
                while (currentTableIndex < int.Parse(expectedTableIndex) + 5)
                {
                    if (expectedCellRow == 1 && tableHeaderType.ToUpper().Equals("WITHHEADER"))
                    {
                        currentNode = document.DocumentNode.SelectSingleNode("//table[" + currentTableIndex + "]/tr[" + expectedCellRow + "]/th[" + expectedCellColumn + "]");
                    } 
                    else
                    {
                        currentNode = document.DocumentNode.SelectSingleNode("//table[" + currentTableIndex + "]/tr[" + expectedCellRow + "]/td[" + expectedCellColumn + "]");
                    }

                    if (currentNode != null)
                    {
                        if (convertSpecialChar(currentNode.InnerText).Equals(expectedCellValue))
                        {
                            return currentTableIndex + "";
                        }
                    }
                    currentTableIndex += 1;
                }
            }
            return null;
        }
        /*===============================================================================================*/
        private static String getCorrectTagOrderInAWR(HtmlAgilityPack.HtmlDocument document, String tagType, String expectedTagIndex, String expectedTagValue)
        {
            HtmlAgilityPack.HtmlNode currentNode;
            String currentValue = null;

            // The tag index follows the same XPath rule: //h3[n] is the n-th such tag within its
            // parent.
            currentNode = document.DocumentNode.SelectSingleNode("//" + tagType + "[" + expectedTagIndex + "]");
            if (currentNode != null)
            {
                currentValue = currentNode.InnerText;
                if (currentValue != null && convertSpecialChar(currentValue).Equals(expectedTagValue))
                {
                    return expectedTagIndex;
                }
                currentValue = null;
            }

            if (currentValue == null)
            {
                // Tries the indexes from expected - 5 (minimum 0) to expected + 4 in ascending
                // order. For example, "15" tries 10 to 19, so a lower match wins over a nearer
                // higher one. Index 0 matches nothing.
                int currentTagIndex = Math.Max(int.Parse(expectedTagIndex) - 5, 0);
                while (currentTagIndex < int.Parse(expectedTagIndex) + 5)
                {
                    currentNode = document.DocumentNode.SelectSingleNode("//" + tagType + "[" + currentTagIndex + "]");
                    if (currentNode != null)
                    {
                        if (convertSpecialChar(currentNode.InnerText).Equals(expectedTagValue))
                        {
                            return currentTagIndex + "";
                        }
                    }
                    currentTagIndex += 1;
                }
            }
            return null;
        }
        /*===============================================================================================*/

        private static Boolean validationCheck()
        {
            // If Program's network time check fails, Program.disableLicense is called and
            // validation returns false. writeXML then stops without writing anything.
            Boolean networkValidation = Program.networkTimeValidation(true);
            if (!networkValidation)
            {
                Program.disableLicense();
                Console.Out.WriteLine("Program self validation failed!");
                return false;
            }
            
            // Depends on setGeneralDatabaseProperties having set isStandby and release. The AWR
            // creation time is in table 4 for a standby, table 3 for a release 11 primary, and
            // table 2 otherwise.
            if (!isStandby.ToUpper().Equals("YES"))
            {
                if (release == "11")
                {
                    currentNode = inputAwr[0].DocumentNode.SelectSingleNode("//table[3]");
                }
                else
                {
                    currentNode = inputAwr[0].DocumentNode.SelectSingleNode("//table[2]");
                }
            }
            else
            {
                currentNode = inputAwr[0].DocumentNode.SelectSingleNode("//table[4]");
            }
            // Reads the third cell of the first data row and parses it exactly as "dd-MMM-yy
            // HH:mm:ss" with invariant month names. Text in any other form throws a
            // FormatException.
            DateTime awrCreateTime = DateTime.ParseExact(getTableItemValue("WithHeader", 1, 3), "dd-MMM-yy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            // Today has a time of midnight. validEnd is also midnight, so an AWR taken later on
            // the end day counts as after validEnd.
            DateTime systemCurrentTime = DateTime.Today;
            DateTime validStart = DateTime.ParseExact(Program.validSTart, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            DateTime validEnd = DateTime.ParseExact(Program.validEnd, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            // Fails if today is outside the start to end range, or if the AWR was created after
            // the end date.
            if (systemCurrentTime < validStart || systemCurrentTime > validEnd || awrCreateTime > validEnd)
            {
                Program.disableLicense();
                Console.Out.WriteLine("Program self validation failed!");
                return false;
            }

            return true;
        }
        /*===============================================================================================*/
        private static void setGeneralDatabaseProperties()
        {
            // Every value below is read from the first data row of db_info's first table. Each
            // call re-walks from that table because currentNode stays on it.
            currentNode = inputDBInfo.DocumentNode.SelectSingleNode("//table[1]");
            // Cell 1 is the size, stored with " GB" appended.
            config.set("database.size", getTableItemValue("WithHeader", 1, 1) + " GB");
            // Only the exact text PRIMARY makes the database primary. Any other role text, in any
            // case, marks it as standby.
            if (getTableItemValue("WithHeader", 1, 2) == "PRIMARY")
                isStandby = "no";
            else isStandby = "yes";
            config.set("database.standby", isStandby);
            config.set("database.archived", getTableItemValue("WithHeader", 1, 3).ToLower());
            config.set("database.flashback", getTableItemValue("WithHeader", 1, 4).ToLower());
            if (getTableItemValue("WithHeader", 1, 5) == "YES")
            {
                isASM = "yes";
                config.set("database.filesystem", "ASM");
            }
            else
            {
                isASM = "no";
                config.set("database.filesystem", "OS File System");
            }
            // Only the config value is updated here. The nodes field was already parsed in
            // writeXML, so the loop counts keep the earlier config value.
            config.set("database.nodes", getTableItemValue("WithHeader", 1, 6));

            if (!isStandby.ToUpper().Equals("YES"))
            {
                // The database name is the first cell of the first node's AWR table 1 for a
                // primary, or table 2 for a standby.
                currentNode = inputAwr[0].DocumentNode.SelectSingleNode("//table[1]");
            }
            else
            {
                currentNode = inputAwr[0].DocumentNode.SelectSingleNode("//table[2]");
            }
            config.set("database.name", getTableItemValue("WithHeader", 1, 1));
            if (!isStandby.ToUpper().Equals("YES"))
            {
                // For a primary, a release not found in the AWR is taken from the configured
                // database.version.
                release = getDatabaseRelease("primary");
                if (release != null)
                {
                    config.set("database.version", release);
                }
                else
                {
                    release = config.get("database.version");
                }
                // Keeps the first two characters, for example "11", which needs a version of at
                // least two characters. createAWRNode and the SQL id code compare against this.
                release = release.Substring(0, 2);
            }
            else
            {
                // For a standby, the version found is stored in config and cut to two characters.
                release = getDatabaseRelease("standby");
                if (release != null)
                {
                    config.set("database.version", release);
                    release = release.Substring(0, 2);
                }
                else {
                    // When no release is found for a standby, "11" is assumed and the configured
                    // version is left unchanged.
                    release = "11";
                }
            }
            // Writes back the configured signing place, or a fixed default when none is set. The
            // Customer block can then read it with no default.
            config.set("customer.signingplace", config.get("customer.signingplace", "Hà Nội"));
        }
        /*===============================================================================================*/
        private static void createGeneralNodes()
        {
            // All date values are relative to today's date, with a time of midnight.
            DateTime currentTime = DateTime.Today;
            DateTime firstDayOfMonth = new DateTime(currentTime.Year, currentTime.Month, 1);
            // The previous calendar month. For example, any day in March gives 01/02 as its first
            // day and the last day of February as its last.
            DateTime firstDayOfLastMonth = firstDayOfMonth.AddMonths(-1);
            DateTime lastDayOfLastMonth = firstDayOfMonth.AddDays(-1);
            // contract.startdate must be in dd/MM/yyyy form, or ParseExact throws.
            DateTime startContractDate = DateTime.ParseExact(config.get("contract.startdate"), "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            // Number of whole months since the contract start. For example, start 15/01 and today
            // 20/03 give 2.
            int monthOfContract = GetMonthsBetween(startContractDate, DateTime.Today);

            // Each block reassigns contentNode and appends it to the root, in the order Date,
            // Contract, Customer, the next party block, Composer, Server and Database. The child
            // values are config texts.
            contentNode = doc.CreateElement("Date");
            rootNode.AppendChild(contentNode);
            XmlNode todayNode = doc.CreateElement("today");
            todayNode.AppendChild(doc.CreateTextNode(String.Format("{0:dd/MM/yyyy}", currentTime)));
            contentNode.AppendChild(todayNode);
            XmlNode monthYearNode = doc.CreateElement("monthyear");
            monthYearNode.AppendChild(doc.CreateTextNode(String.Format("{0:MM/yyyy}", currentTime)));
            contentNode.AppendChild(monthYearNode);
            XmlNode firstDayOfLastMonthNode = doc.CreateElement("firstdaylastmonth");
            firstDayOfLastMonthNode.AppendChild(doc.CreateTextNode(String.Format("{0:dd/MM/yyyy}", firstDayOfLastMonth)));
            contentNode.AppendChild(firstDayOfLastMonthNode);
            XmlNode lastDayOfLastMonthNode = doc.CreateElement("lastdaylastmonth");
            lastDayOfLastMonthNode.AppendChild(doc.CreateTextNode(String.Format("{0:dd/MM/yyyy}", lastDayOfLastMonth)));
            contentNode.AppendChild(lastDayOfLastMonthNode);
            XmlNode firstdayOfContractMonthNode = doc.CreateElement("firstdayofcontractmonth");
            // The last completed contract month runs from start plus (m - 1) months to the day
            // before start plus m months. With start 15/01 and m 2, it runs from 15/02 to 14/03.
            firstdayOfContractMonthNode.AppendChild(doc.CreateTextNode(String.Format("{0:dd/MM/yyyy}", startContractDate.AddMonths(monthOfContract - 1))));
            contentNode.AppendChild(firstdayOfContractMonthNode);
            XmlNode lastdayOfContractMonthNode = doc.CreateElement("lastdayofcontractmonth");
            lastdayOfContractMonthNode.AppendChild(doc.CreateTextNode(String.Format("{0:dd/MM/yyyy}", startContractDate.AddMonths(monthOfContract).AddDays(-1))));
            contentNode.AppendChild(lastdayOfContractMonthNode);

            contentNode = doc.CreateElement("Contract");
            rootNode.AppendChild(contentNode);
            XmlNode monthOfContractNode = doc.CreateElement("monthofcontract");
            monthOfContractNode.AppendChild(doc.CreateTextNode(monthOfContract.ToString()));
            contentNode.AppendChild(monthOfContractNode);
            XmlNode contractNumber = doc.CreateElement("contractnumber");
            contractNumber.AppendChild(doc.CreateTextNode(config.get("contract.number")));
            contentNode.AppendChild(contractNumber);
            XmlNode workscope = doc.CreateElement("workscope");
            workscope.AppendChild(doc.CreateTextNode(config.get("contract.workscope")));
            contentNode.AppendChild(workscope);
            XmlNode bidpackage = doc.CreateElement("bidpackage");
            bidpackage.AppendChild(doc.CreateTextNode(config.get("contract.bidpackage")));
            contentNode.AppendChild(bidpackage);
            XmlNode project = doc.CreateElement("project");
            project.AppendChild(doc.CreateTextNode(config.get("contract.project")));
            contentNode.AppendChild(project);

            contentNode = doc.CreateElement("Customer");
            rootNode.AppendChild(contentNode);
            XmlNode customerdepartmentincharge = doc.CreateElement("departmentincharge");
            customerdepartmentincharge.AppendChild(doc.CreateTextNode(config.get("customer.departmentincharge")));
            contentNode.AppendChild(customerdepartmentincharge);
            XmlNode customerpersonincharge = doc.CreateElement("personincharge");
            customerpersonincharge.AppendChild(doc.CreateTextNode(config.get("customer.personincharge")));
            contentNode.AppendChild(customerpersonincharge);
            XmlNode customerplace = doc.CreateElement("place");
            customerplace.AppendChild(doc.CreateTextNode(config.get("customer.place")));
            contentNode.AppendChild(customerplace);
            XmlNode behalf = doc.CreateElement("behalf");
            behalf.AppendChild(doc.CreateTextNode(config.get("customer.behalf")));
            contentNode.AppendChild(behalf);
            XmlNode customerbehalftitle = doc.CreateElement("behalftitle");
            customerbehalftitle.AppendChild(doc.CreateTextNode(config.get("customer.behalftitle")));
            contentNode.AppendChild(customerbehalftitle);
            XmlNode customername = doc.CreateElement("name");
            customername.AppendChild(doc.CreateTextNode(config.get("customer.name")));
            contentNode.AppendChild(customername);
            XmlNode customertelephone = doc.CreateElement("telephone");
            customertelephone.AppendChild(doc.CreateTextNode(config.get("customer.telephone")));
            contentNode.AppendChild(customertelephone);
            XmlNode customerfax = doc.CreateElement("fax");
            customerfax.AppendChild(doc.CreateTextNode(config.get("customer.fax")));
            contentNode.AppendChild(customerfax);
            XmlNode signingplace = doc.CreateElement("signingplace");
            signingplace.AppendChild(doc.CreateTextNode(config.get("customer.signingplace")));
            contentNode.AppendChild(signingplace);

            contentNode = doc.CreateElement("Ixlevia");
            rootNode.AppendChild(contentNode);
            XmlNode ixleviaBehalf = doc.CreateElement("behalf");
            ixleviaBehalf.AppendChild(doc.CreateTextNode(config.get("ixlevia.behalf")));
            contentNode.AppendChild(ixleviaBehalf);
            XmlNode ixleviaBehalftitle = doc.CreateElement("behalftitle");
            ixleviaBehalftitle.AppendChild(doc.CreateTextNode(config.get("ixlevia.behalftitle")));
            contentNode.AppendChild(ixleviaBehalftitle);
            XmlNode ixleviaName = doc.CreateElement("name");
            ixleviaName.AppendChild(doc.CreateTextNode(config.get("ixlevia.name")));
            contentNode.AppendChild(ixleviaName);
            XmlNode ixleviaTelephone = doc.CreateElement("telephone");
            ixleviaTelephone.AppendChild(doc.CreateTextNode(config.get("ixlevia.telephone")));
            contentNode.AppendChild(ixleviaTelephone);
            XmlNode ixleviaFax = doc.CreateElement("fax");
            ixleviaFax.AppendChild(doc.CreateTextNode(config.get("ixlevia.fax")));
            contentNode.AppendChild(ixleviaFax);

            contentNode = doc.CreateElement("Composer");
            rootNode.AppendChild(contentNode);
            XmlNode writerNode = doc.CreateElement("writer");
            writerNode.AppendChild(doc.CreateTextNode(config.get("composer.writer")));
            contentNode.AppendChild(writerNode);
            XmlNode reviewerNode = doc.CreateElement("reviewer");
            reviewerNode.AppendChild(doc.CreateTextNode(config.get("composer.reviewer")));
            contentNode.AppendChild(reviewerNode);

            contentNode = doc.CreateElement("Server");
            rootNode.AppendChild(contentNode);
            XmlNode serverPlatform = doc.CreateElement("platform");
            serverPlatform.AppendChild(doc.CreateTextNode(config.get("server.platform")));
            contentNode.AppendChild(serverPlatform);
            XmlNode serverOS = doc.CreateElement("os");
            serverOS.AppendChild(doc.CreateTextNode(config.get("server.os")));
            contentNode.AppendChild(serverOS);
            XmlNode serverCpu = doc.CreateElement("cpu");
            serverCpu.AppendChild(doc.CreateTextNode(config.get("server.cpu")));
            contentNode.AppendChild(serverCpu);
            XmlNode serverSpeed = doc.CreateElement("speed");
            serverSpeed.AppendChild(doc.CreateTextNode(config.get("server.speed")));
            contentNode.AppendChild(serverSpeed);
            XmlNode serverMemory = doc.CreateElement("memory");
            serverMemory.AppendChild(doc.CreateTextNode(config.get("server.memory")));
            contentNode.AppendChild(serverMemory);

            // The Database block reads values that setGeneralDatabaseProperties wrote into config
            // (name, version, size, archived, flashback, filesystem, nodes), along with other
            // configured keys.
            contentNode = doc.CreateElement("Database");
            rootNode.AppendChild(contentNode);
            XmlNode databaseDisplayName = doc.CreateElement("displayname");
            databaseDisplayName.AppendChild(doc.CreateTextNode(config.get("database.displayname")));
            contentNode.AppendChild(databaseDisplayName);
            XmlNode databaseName = doc.CreateElement("name");
            databaseName.AppendChild(doc.CreateTextNode(config.get("database.name")));
            contentNode.AppendChild(databaseName);
            XmlNode databaseShortName = doc.CreateElement("shortname");
            databaseShortName.AppendChild(doc.CreateTextNode(config.get("database.shortname")));
            contentNode.AppendChild(databaseShortName);
            XmlNode databaseRac = doc.CreateElement("rac");
            databaseRac.AppendChild(doc.CreateTextNode(config.get("database.RAC")));
            contentNode.AppendChild(databaseRac);
            XmlNode databaseNodes = doc.CreateElement("nodes");
            databaseNodes.AppendChild(doc.CreateTextNode(config.get("database.nodes")));
            contentNode.AppendChild(databaseNodes);
            XmlNode databaseVersion = doc.CreateElement("version");
            databaseVersion.AppendChild(doc.CreateTextNode(config.get("database.version")));
            contentNode.AppendChild(databaseVersion);
            XmlNode databaseType = doc.CreateElement("type");
            databaseType.AppendChild(doc.CreateTextNode(config.get("database.type")));
            contentNode.AppendChild(databaseType);
            XmlNode databaseFSType = doc.CreateElement("filesystem");
            databaseFSType.AppendChild(doc.CreateTextNode(config.get("database.filesystem")));
            contentNode.AppendChild(databaseFSType);
            XmlNode databaseSize = doc.CreateElement("size");
            databaseSize.AppendChild(doc.CreateTextNode(config.get("database.size")));
            contentNode.AppendChild(databaseSize);
            XmlNode databaseArchived = doc.CreateElement("archived");
            databaseArchived.AppendChild(doc.CreateTextNode(config.get("database.archived")));
            contentNode.AppendChild(databaseArchived);
            XmlNode databaseFlashback = doc.CreateElement("flashback");
            databaseFlashback.AppendChild(doc.CreateTextNode(config.get("database.flashback")));
            contentNode.AppendChild(databaseFlashback);

        }
        /*===============================================================================================*/
        private static void createAWRNode()
        {
            // Three layouts are hard-coded: release 11 primary, release 11 standby, and any other
            // release. Each section passes a table or heading index, the text expected there, and
            // a row and column range.
            contentNode = doc.CreateElement("AWR");
            rootNode.AppendChild(contentNode);
            String elementId;
            String tableHeaderType;
            String elementName;
            String elementType;
            String expectedIndex;
            String expectedValue;
            int cellRow;
            int cellColumn;
            int fromRow;
            int fromColumn;
            int toRow;
            int toColumn;

            if (release == "11")
            {
                if (isStandby.ToUpper() != "YES")
                {
                    // sectionIndex starts at 1 here, so the release 11 sections are "01" to "08".
                    // SQLList follows as "09" for a primary.
                    elementId = sectionIndex.ToString().PadLeft(2, '0');
                    tableHeaderType = "WithHeader";
                    elementName = "SnapInfo";
                    expectedIndex = "3";
                    expectedValue = "Snap Id";
                    cellRow = 1;
                    cellColumn = 2;
                    fromRow = 2;
                    fromColumn = 1;
                    toRow = fromRow + 1;
                    toColumn = fromColumn + 4;
                    // SnapInfo is the table near index 3 whose header's second cell reads "Snap
                    // Id". It takes rows 2 to 3 and columns 1 to 5.
                    writeXMLForTableType(elementName, elementId, tableHeaderType, nodes, expectedIndex, cellRow, cellColumn, expectedValue, fromRow, fromColumn, toRow, toColumn);
                    sectionIndex++;

                    elementId = sectionIndex.ToString().PadLeft(2, '0');
                    // NoHeader means the checked cell is the first td: "Buffer Nowait %:" in row
                    // 1, column 1. The section takes rows 1 to 5 and columns 1 to 4.
                    tableHeaderType = "NoHeader";
                    elementName = "InstanceEfficiency";
                    expectedIndex = "6";
                    expectedValue = "Buffer Nowait %:";
                    cellRow = 1;
                    cellColumn = 1;
                    fromRow = 1;
                    fromColumn = 1;
                    toRow = fromRow + 4;
                    toColumn = fromColumn + 3;
                    writeXMLForTableType(elementName, elementId, tableHeaderType, nodes, expectedIndex, cellRow, cellColumn, expectedValue, fromRow, fromColumn, toRow, toColumn);
                    sectionIndex++;

                    elementId = sectionIndex.ToString().PadLeft(2, '0');
                    tableHeaderType = "WithHeader";
                    elementName = "Top5Events";
                    expectedIndex = "8";
                    expectedValue = "Event";
                    cellRow = 1;
                    cellColumn = 1;
                    fromRow = 2;
                    fromColumn = 1;
                    toRow = fromRow + 4;
                    toColumn = fromColumn + 5;
                    // Top5Events is the table near index 8 whose header's first cell is "Event".
                    // It takes rows 2 to 6 and columns 1 to 6.
                    writeXMLForTableType(elementName, elementId, tableHeaderType, nodes, expectedIndex, cellRow, cellColumn, expectedValue, fromRow, fromColumn, toRow, toColumn);
                    sectionIndex++;

                    elementId = sectionIndex.ToString().PadLeft(2, '0');
                    elementName = "SQLByElapsed";
                    elementType = "h3";
                    expectedIndex = "15";
                    expectedValue = "SQL ordered by Elapsed Time";
                    fromRow = 2;
                    fromColumn = 1;
                    toRow = fromRow + 2;
                    toColumn = fromColumn + 8;
                    // The SQL sections are found by h3 heading text near the given index. Each
                    // takes rows 2 to 4, which are three statements, and columns 1 to 9 or 1 to
                    // 10.
                    writeXMLForTagNotTable(elementName, elementId, elementType, nodes, expectedIndex, expectedValue, fromRow, fromColumn, toRow, toColumn);
                    sectionIndex++;

                    elementId = sectionIndex.ToString().PadLeft(2, '0');
                    elementName = "SQLByCPU";
                    elementType = "h3";
                    expectedIndex = "16";
                    expectedValue = "SQL ordered by CPU Time";
                    fromRow = 2;
                    fromColumn = 1;
                    toRow = fromRow + 2;
                    toColumn = fromColumn + 9;
                    writeXMLForTagNotTable(elementName, elementId, elementType, nodes, expectedIndex, expectedValue, fromRow, fromColumn, toRow, toColumn);
                    sectionIndex++;

                    elementId = sectionIndex.ToString().PadLeft(2, '0');
                    elementName = "SQLByGets";
                    elementType = "h3";
                    expectedIndex = "18";
                    expectedValue = "SQL ordered by Gets";
                    fromRow = 2;
                    fromColumn = 1;
                    toRow = fromRow + 2;
                    toColumn = fromColumn + 9;
                    writeXMLForTagNotTable(elementName, elementId, elementType, nodes, expectedIndex, expectedValue, fromRow, fromColumn, toRow, toColumn);
                    sectionIndex++;

                    elementId = sectionIndex.ToString().PadLeft(2, '0');
                    elementName = "SQLByReads";
                    elementType = "h3";
                    expectedIndex = "19";
                    expectedValue = "SQL ordered by Reads";
                    fromRow = 2;
                    fromColumn = 1;
                    toRow = fromRow + 2;
                    toColumn = fromColumn + 9;
                    writeXMLForTagNotTable(elementName, elementId, elementType, nodes, expectedIndex, expectedValue, fromRow, fromColumn, toRow, toColumn);
                    sectionIndex++;

                    elementId = sectionIndex.ToString().PadLeft(2, '0');
                    elementName = "SQLByExecutions";
                    elementType = "h3";
                    expectedIndex = "21";
                    expectedValue = "SQL ordered by Executions";
                    fromRow = 2;
                    fromColumn = 1;
                    toRow = fromRow + 2;
                    toColumn = fromColumn + 8;
                    writeXMLForTagNotTable(elementName, elementId, elementType, nodes, expectedIndex, expectedValue, fromRow, fromColumn, toRow, toColumn);
                }
                else
                {
                    // The standby pages hold the same summary tables two positions later: Snap Id
                    // near 4, efficiency near 8, events near 10.
                    elementId = sectionIndex.ToString().PadLeft(2, '0');
                    tableHeaderType = "WithHeader";
                    elementName = "SnapInfo";
                    expectedIndex = "4";
                    expectedValue = "Snap Id";
                    cellRow = 1;
                    cellColumn = 2;
                    fromRow = 2;
                    fromColumn = 1;
                    toRow = fromRow + 1;
                    toColumn = fromColumn + 4;
                    writeXMLForTableType(elementName, elementId, tableHeaderType, nodes, expectedIndex, cellRow, cellColumn, expectedValue, fromRow, fromColumn, toRow, toColumn);
                    sectionIndex++;

                    elementId = sectionIndex.ToString().PadLeft(2, '0');
                    tableHeaderType = "NoHeader";
                    elementName = "InstanceEfficiency";
                    expectedIndex = "8";
                    expectedValue = "Buffer Nowait %:";
                    cellRow = 1;
                    cellColumn = 1;
                    fromRow = 1;
                    fromColumn = 1;
                    toRow = fromRow + 4;
                    toColumn = fromColumn + 3;
                    writeXMLForTableType(elementName, elementId, tableHeaderType, nodes, expectedIndex, cellRow, cellColumn, expectedValue, fromRow, fromColumn, toRow, toColumn);
                    sectionIndex++;

                    elementId = sectionIndex.ToString().PadLeft(2, '0');
                    tableHeaderType = "WithHeader";
                    elementName = "Top5Events";
                    expectedIndex = "10";
                    expectedValue = "Event";
                    cellRow = 1;
                    cellColumn = 1;
                    fromRow = 2;
                    fromColumn = 1;
                    toRow = fromRow + 4;
                    toColumn = fromColumn + 4;
                    writeXMLForTableType(elementName, elementId, tableHeaderType, nodes, expectedIndex, cellRow, cellColumn, expectedValue, fromRow, fromColumn, toRow, toColumn);
                    sectionIndex++;

                    elementId = sectionIndex.ToString().PadLeft(2, '0');
                    // Standby SQL sections are found by a table whose text starts with the given
                    // words, near table 66, 61, 71, 76 or 81. Each takes up to 3 records of 8
                    // columns, or 7 columns for executions.
                    writeXMLForNodesForStandby("WithHeader", "SQLByElapsed", "SQL ordered by Elapsed time for DB", elementId, nodes, "table", "66", 3, 8);
                    sectionIndex++;

                    elementId = sectionIndex.ToString().PadLeft(2, '0');
                    writeXMLForNodesForStandby("WithHeader", "SQLByCPU", "SQL ordered by CPU", elementId, nodes, "table", "61", 3, 8);
                    sectionIndex++;

                    elementId = sectionIndex.ToString().PadLeft(2, '0');
                    writeXMLForNodesForStandby("WithHeader", "SQLByGets", "SQL ordered by Gets", elementId, nodes, "table", "71", 3, 8);
                    sectionIndex++;

                    elementId = sectionIndex.ToString().PadLeft(2, '0');
                    writeXMLForNodesForStandby("WithHeader", "SQLByReads", "SQL ordered by Reads", elementId, nodes, "table", "76", 3, 8);
                    sectionIndex++;

                    elementId = sectionIndex.ToString().PadLeft(2, '0');
                    writeXMLForNodesForStandby("WithHeader", "SQLByExecutions", "SQL ordered by Executions", elementId, nodes, "table", "81", 3, 7);
                }
            }
            else
            {
                // For other releases, the counter is incremented before the first section, so ids
                // run from "02" to "09" and SQLList gets "10".
                sectionIndex++;
                elementId = sectionIndex.ToString().PadLeft(2, '0');
                tableHeaderType = "WithHeader";
                elementName = "SnapInfo";
                expectedIndex = "2";
                expectedValue = "Snap Id";
                cellRow = 1;
                cellColumn = 2;
                fromRow = 2;
                fromColumn = 1;
                toRow = fromRow + 1;
                toColumn = fromColumn + 4;
                writeXMLForTableType(elementName, elementId, tableHeaderType, nodes, expectedIndex, cellRow, cellColumn, expectedValue, fromRow, fromColumn, toRow, toColumn);
                sectionIndex++;

                elementId = sectionIndex.ToString().PadLeft(2, '0');
                tableHeaderType = "NoHeader";
                elementName = "InstanceEfficiency";
                expectedIndex = "6";
                expectedValue = "Buffer Nowait %:";
                cellRow = 1;
                cellColumn = 1;
                fromRow = 1;
                fromColumn = 1;
                toRow = fromRow + 4;
                toColumn = fromColumn + 3;
                writeXMLForTableType(elementName, elementId, tableHeaderType, nodes, expectedIndex, cellRow, cellColumn, expectedValue, fromRow, fromColumn, toRow, toColumn);
                sectionIndex++;

                elementId = sectionIndex.ToString().PadLeft(2, '0');
                tableHeaderType = "WithHeader";
                elementName = "Top5Events";
                expectedIndex = "8";
                expectedValue = "Event";
                cellRow = 1;
                cellColumn = 1;
                fromRow = 2;
                fromColumn = 1;
                toRow = fromRow + 4;
                toColumn = fromColumn + 5;
                writeXMLForTableType(elementName, elementId, tableHeaderType, nodes, expectedIndex, cellRow, cellColumn, expectedValue, fromRow, fromColumn, toRow, toColumn);
                sectionIndex++;

                // These pages have the SQL headings at 9 to 13, and their tables have one column
                // fewer than on release 11.
                elementId = sectionIndex.ToString().PadLeft(2, '0');
                elementName = "SQLByElapsed";
                elementType = "h3";
                expectedIndex = "9";
                expectedValue = "SQL ordered by Elapsed Time";
                fromRow = 2;
                fromColumn = 1;
                toRow = fromRow + 2;
                toColumn = fromColumn + 7;
                writeXMLForTagNotTable(elementName, elementId, elementType, nodes, expectedIndex, expectedValue, fromRow, fromColumn, toRow, toColumn);
                sectionIndex++;

                elementId = sectionIndex.ToString().PadLeft(2, '0');
                elementName = "SQLByCPU";
                elementType = "h3";
                expectedIndex = "10";
                expectedValue = "SQL ordered by CPU Time";
                fromRow = 2;
                fromColumn = 1;
                toRow = fromRow + 2;
                toColumn = fromColumn + 7;
                writeXMLForTagNotTable(elementName, elementId, elementType, nodes, expectedIndex, expectedValue, fromRow, fromColumn, toRow, toColumn);
                sectionIndex++;

                elementId = sectionIndex.ToString().PadLeft(2, '0');
                elementName = "SQLByGets";
                elementType = "h3";
                expectedIndex = "11";
                expectedValue = "SQL ordered by Gets";
                fromRow = 2;
                fromColumn = 1;
                toRow = fromRow + 2;
                toColumn = fromColumn + 8;
                writeXMLForTagNotTable(elementName, elementId, elementType, nodes, expectedIndex, expectedValue, fromRow, fromColumn, toRow, toColumn);
                sectionIndex++;

                elementId = sectionIndex.ToString().PadLeft(2, '0');
                elementName = "SQLByReads";
                elementType = "h3";
                expectedIndex = "12";
                expectedValue = "SQL ordered by Reads";
                fromRow = 2;
                fromColumn = 1;
                toRow = fromRow + 2;
                toColumn = fromColumn + 8;
                writeXMLForTagNotTable(elementName, elementId, elementType, nodes, expectedIndex, expectedValue, fromRow, fromColumn, toRow, toColumn);
                sectionIndex++;

                elementId = sectionIndex.ToString().PadLeft(2, '0');
                elementName = "SQLByExecutions";
                elementType = "h3";
                expectedIndex = "13";
                expectedValue = "SQL ordered by Executions";
                fromRow = 2;
                fromColumn = 1;
                toRow = fromRow + 2;
                toColumn = fromColumn + 7;
                writeXMLForTagNotTable(elementName, elementId, elementType, nodes, expectedIndex, expectedValue, fromRow, fromColumn, toRow, toColumn);
            }

            // SQL text lists are built only for primary databases, using the release cut in
            // setGeneralDatabaseProperties.
            if (isStandby.ToUpper() != "YES")
            {
                sectionIndex++;
                elementId = sectionIndex.ToString().PadLeft(2, '0');
                writeSqlIdXMLForNodes(release, "SQLList", elementId, nodes);
            }
        }
        /*===============================================================================================*/
        private static void createNodesFromDBInfoFile()
        {
            int fromRow;
            int fromColumn;
            int toRow;
            int toColumn;
            String tableHeaderType;
            String elementId;
            String elementName;
            String expectedIndex;
            String expectedValue;
            int cellRow;
            int cellColumn;
            XmlNode node;

            // Check well-formed AWR document.
            String backupNode = getCorrectTableOrderInAWR(inputDBInfo, "WithHeader", "2",1, 1, "START TIME");
            // createXMLForBackupSet repeats this same check, so when it passes here the result is
            // not null and can be appended directly.
            if (backupNode != null)
            { 
                // numOfRows 0 leaves the backup info tables uncapped, and 10 columns are copied
                // for each set.
                rootNode.AppendChild(createXMLForBackupSet("Backup", "0001", "table", 0, 10));
            }
            tableHeaderType = "WithHeader";
            elementId = "0002";
            elementName = "IndexToBeRebalance";
            // IndexToBeRebalance is the db_info table near index 10 whose header starts with
            // TABLESPACE_NAME. It takes rows 2 to 6 and columns 1 to 8.
            expectedIndex = "10";
            expectedValue = "TABLESPACE_NAME";
            cellRow = 1;
            cellColumn = 1;
            fromRow = 2;
            fromColumn = 1;
            toRow = fromRow + 4;
            toColumn = fromColumn + 7;

            node = createXMLFromTableNew(inputDBInfo, elementName, elementId, tableHeaderType, expectedIndex, cellRow, cellColumn, expectedValue, fromRow, fromColumn, toRow, toColumn);
            if ( node != null ) rootNode.AppendChild(node);

            tableHeaderType = "WithHeader";
            elementId = "0003";
            elementName = "AccountsWithDBARole";
            expectedIndex = "8";
            expectedValue = "GRANTEE";
            cellRow = 1;
            cellColumn = 1;
            fromRow = 2;
            fromColumn = 1;
            // toRow 0 means every row to the end of the table. Accounts take columns 1 to 3, and
            // profiles (near table 9) take columns 1 to 4.
            toRow = 0;
            toColumn = fromColumn + 2;

            node = createXMLFromTableNew(inputDBInfo, elementName, elementId, tableHeaderType, expectedIndex, cellRow, cellColumn, expectedValue, fromRow, fromColumn, toRow, toColumn);
            if (node != null) rootNode.AppendChild(node);


            tableHeaderType = "WithHeader";
            elementId = "0004";
            elementName = "Profile";
            expectedIndex = "9";
            expectedValue = "PROFILE";
            cellRow = 1;
            cellColumn = 1;
            fromRow = 2;
            fromColumn = 1;
            toRow = 0;
            toColumn = fromColumn + 3;

            node = createXMLFromTableNew(inputDBInfo, elementName, elementId, tableHeaderType, expectedIndex, cellRow, cellColumn, expectedValue, fromRow, fromColumn, toRow, toColumn);
            if (node != null) rootNode.AppendChild(node);
        }
        /*===============================================================================================*/
        private static void createCRSNode()
        {
            // The CRS element is filled first and appended to the root only at the end of the
            // method.
            contentNode = doc.CreateElement("CRS");

            String tableHeaderType;
            String elementId;
            String elementName;
            String expectedIndex;
            String expectedValue;
            int cellRow;
            int cellColumn;
            int fromRow;
            int fromColumn;
            int toRow;
            int toColumn;

            // Cluster data exists only for more than one node, matching loadFiles, which loads
            // cluster_info only in that case.
            if (nodes > 1)
            {
                tableHeaderType = "NoHeader";
                elementId = "0005";
                elementName = "Cluster";
                expectedIndex = "1";
                expectedValue = "";
                // Row and column 0 skip the text check, so cluster_info table 1 is used as it is
                // and the builder never returns null.
                cellRow = 0;
                cellColumn = 0;
                fromRow = 1;
                fromColumn = 1;
                // One row per node in column 1. For example, 2 nodes give rows 1 and 2, each split
                // into contentline elements.
                toRow = fromRow + nodes - 1;
                toColumn = fromColumn;
                contentNode.AppendChild(createXMLFromTableNew(inputClusterInfo, elementName, elementId, tableHeaderType, expectedIndex, cellRow, cellColumn, expectedValue, fromRow, fromColumn, toRow, toColumn));
                // The crs_stat file name comes from the crsstat_log key and sits under rootPath.
                // Its rows get ids starting with "0006".
                contentNode.AppendChild(readTextFiles(rootPath + "\\" + config.get("crsstat_log","crs_stat.log"), "0006"));
            }

            tableHeaderType = "WithHeader";
            elementId = "0007";
            elementName = "InstanceRole";
            expectedIndex = "3";
            expectedValue = "";
            cellRow = 0;
            cellColumn = 0;
            fromRow = 2;
            fromColumn = 1;
            // InstanceRole is db_info table 3, unchecked, with one data row per node. For example,
            // 2 nodes give rows 2 to 3 and columns 1 to 5.
            toRow = fromRow + nodes - 1;
            toColumn = fromColumn + 4;

            contentNode.AppendChild(createXMLFromTableNew(inputDBInfo, elementName, elementId, tableHeaderType, expectedIndex, cellRow, cellColumn, expectedValue, fromRow, fromColumn, toRow, toColumn));

            rootNode.AppendChild(contentNode);
        }
        /*===============================================================================================*/
        private static void createDiskUsageNode()
        {
            // The section counter is advanced here even though the disk ids below use fixed "0008"
            // prefixes.
            sectionIndex++;
            int fromRow;
            int fromColumn;
            int toRow;
            int toColumn;
            String tableHeaderType;
            String elementId;
            String elementName;
            String expectedIndex;
            String expectedValue;
            int cellRow;
            int cellColumn;

            contentNode = doc.CreateElement("DiskUsage");
            rootNode.AppendChild(contentNode);

            for (int i = 1; i <= nodes; i++)
            {

                tableHeaderType = "WithHeader";
                // The id is "0008" plus the two-digit node number, for example "000801" for node
                // 1.
                elementId = "0008" + i.ToString().PadLeft(2, '0');
                elementName = "DiskNode";
                // Node i's disk table is taken as table i of the disk usage page, with no text
                // check, and all rows from 2 to the end are copied.
                expectedIndex = i.ToString();
                expectedValue = "";
                cellRow = 0;
                cellColumn = 0;
                fromRow = 2;
                fromColumn = 1;
                toRow = 0;
                toColumn = fromColumn + 5;
                contentNode.AppendChild(createXMLFromTableNew(inputDiskUsageInfo, elementName, elementId, tableHeaderType, expectedIndex, cellRow, cellColumn, expectedValue, fromRow, fromColumn, toRow, toColumn));
            }

            if (isASM.ToUpper().Equals("YES"))
            {
                tableHeaderType = "WithHeader";
                // The ASM table continues the numbering after the nodes. For example, 2 nodes give
                // "000803".
                elementId = "0008" + (nodes + 1).ToString().PadLeft(2, '0');
                elementName = "DiskASM";
                expectedIndex = "4";
                expectedValue = "ASM NAME";
                cellRow = 0;
                cellColumn = 0;
                fromRow = 2;
                fromColumn = 1;
                toRow = 0;
                toColumn = fromColumn + 4;
                XmlNode node = createXMLFromTableNew(inputDBInfo, elementName, elementId, tableHeaderType, expectedIndex, cellRow, cellColumn, expectedValue, fromRow, fromColumn, toRow, toColumn);
                // The ASM table is db_info table 4 without a text check, and it is appended under
                // the root, not inside DiskUsage.
                if (node != null) rootNode.AppendChild(node);
            }
        }
        /*===============================================================================================*/
        private static void createAssessmentNode()
        {
            sectionIndex++;

            contentNode = doc.CreateElement("Assessment");
            rootNode.AppendChild(contentNode);
            XmlNode assessmentClusterNode = doc.CreateElement("Cluster");
            contentNode.AppendChild(assessmentClusterNode);
            XmlNode resultNode = doc.CreateElement("result");
            String resultValue = config.get("assessment.result");
            // Uses the configured result when present. Otherwise a fixed text is chosen by node
            // count: one for a single node and another for a cluster.
            if (resultValue == null)
            {
                if (nodes == 1)
                {
                    resultValue = "Không có Clusterware";
                }
                else
                {
                    resultValue = "Clusterware và các dịch vụ hoạt động ổn định";
                }
            }
            resultNode.AppendChild(doc.CreateTextNode(resultValue));

            assessmentClusterNode.AppendChild(resultNode);
            resultNode = doc.CreateElement("comment");
            resultValue = config.get("assessment.comment");
            if (resultValue == null)
            {
                // Without a configured comment, only clusters get a default text, and a single
                // node keeps the null value.
                if (nodes != 1)
                {
                    resultValue = "Clusterware và các thành phần của nó hoạt động bình thường";
                }
            }
            resultNode.AppendChild(doc.CreateTextNode(resultValue));

            assessmentClusterNode.AppendChild(resultNode);

        }

        /// <summary>
        /// Builds the Assessment section with ten items in a fixed order. Each item's result and
        /// comment come from config, with defaults given here.
        /// </summary>
        private static void createAssessmentNodeNew()
        {
            contentNode = doc.CreateElement("Assessment");
            rootNode.AppendChild(contentNode);

            // createAssessmentItem already appends the item to contentNode. AppendChild on a node
            // that is already in the tree moves it to the end of the same parent, so each item
            // appears once.
            contentNode.AppendChild(createAssessmentItem("CPU", "CPU result", "CPU comment"));
            contentNode.AppendChild(createAssessmentItem("Memory", "Memory result", "Memory comment"));
            contentNode.AppendChild(createAssessmentItem("Queue", "Queue result", "Queue comment"));
            contentNode.AppendChild(createAssessmentItem("Space", "Space result", "Space comment"));

            // The Cluster defaults depend on node count. A single node gets one fixed text and an
            // empty comment, and a cluster gets two other fixed texts.
            if (nodes == 1)
            {
                contentNode.AppendChild(createAssessmentItem("Cluster", "Không có Clusterware", ""));
            }
            else
            {
                contentNode.AppendChild(createAssessmentItem("Cluster", "Clusterware và các dịch vụ hoạt động ổn định", "Clusterware và các thành phần của nó hoạt động bình thường"));
            }
            contentNode.AppendChild(createAssessmentItem("InstanceEfficiency", "InstanceEfficiency result", "InstanceEfficiency comment"));
            contentNode.AppendChild(createAssessmentItem("WaitEvent", "WaitEvent result", "WaitEvent comment"));
            contentNode.AppendChild(createAssessmentItem("SQLStatement", "SQLStatement result", "SQLStatement comment"));
            contentNode.AppendChild(createAssessmentItem("Backup", "Backup result", "Backup comment"));
            contentNode.AppendChild(createAssessmentItem("Error", "Error result", "Error comment"));
        }

        /// <summary>
        /// Reads "assessment." plus the lowercased element name plus ".result" or ".comment", for
        /// example assessment.instanceefficiency.result. The default is used when the key returns
        /// null.
        /// </summary>
        private static XmlNode createAssessmentItem(String elementName, String defaultResult, String defaultComment)
        {
            XmlNode assessmentItemNode = doc.CreateElement(elementName);
            // Appends the item to the current section immediately. The caller's AppendChild then
            // only moves it to the end.
            contentNode.AppendChild(assessmentItemNode);
            
            XmlNode resultNode = doc.CreateElement("result");
            String resultValue = config.get("assessment." + elementName.ToLower()+ ".result");
            if (resultValue == null)
            {
                resultValue = defaultResult;
            }

            // The value is split on '|', and each part that is non-blank after cleaning becomes a
            // row. For example, "Load high|  |Add CPU" gives the rows "Load high" and "Add CPU".
            String[] resultData = resultValue.Split('|');
            foreach (String item in resultData)
            {
                if (!convertSpecialChar(item).Equals(""))
                {
                    XmlNode rowNode = doc.CreateElement("row");
                    rowNode.AppendChild(doc.CreateTextNode(convertSpecialChar(item)));
                    resultNode.AppendChild(rowNode);
                }
            }

            assessmentItemNode.AppendChild(resultNode);
            resultNode = doc.CreateElement("comment");
            resultValue = config.get("assessment." + elementName.ToLower() + ".comment");
            if (resultValue == null)
            {
                resultValue = defaultComment;
            }

            // An empty default comment yields a comment element with no rows.
            String[] commentData = resultValue.Split('|');
            foreach (String item in commentData)
            {
                if (!convertSpecialChar(item).Equals(""))
                {
                    XmlNode rowNode = doc.CreateElement("row");
                    rowNode.AppendChild(doc.CreateTextNode(convertSpecialChar(item)));
                    resultNode.AppendChild(rowNode);
                }
            }

            assessmentItemNode.AppendChild(resultNode);
            return assessmentItemNode;
        }
        /*===============================================================================================*/
        private static Boolean loadFiles(HtmlWeb web)
        {
            try
            {
                // Node i's AWR path comes from database.awr_node{i}, with "awr{i}.html" as the
                // default, under rootPath.
                for (int i = 1; i <= nodes; i++)
                {
                    String filename = rootPath + "\\" + config.get("database.awr_node" + i, "awr" + i + ".html");
                    // A missing file is caught here first, because File.ReadAllText throws
                    // FileNotFoundException before Load is reached.
                    awr10gPreProcessing(filename);
                    inputAwr.Add(web.Load(filename));
                }
            }
            catch (FileNotFoundException)
            {
                // Fallback when a named AWR file is missing. The prefix splits into a folder and a
                // name start. For example, "awr\\rpt_" searches rootPath\awr for "rpt_*.html".
                // Files are used only when their count equals the node count, else loading fails,
                // and node i takes the first file containing "_i_".
                String prefix = config.get("database.awr_prefix", "");
                if (!prefix.Equals(""))
                {
                    // The files found replace those of the nodes loaded before the missing one.
                    inputAwr.Clear();
                    String[] files = Directory.GetFiles(rootPath + "\\" + prefix.Substring(0, Math.Max(prefix.LastIndexOf("\\"), 0)), prefix.Substring(prefix.LastIndexOf("\\") + 1) + "*.html");
                    if (files.Count() == nodes)
                    {
                        for (int i = 1; i <= nodes; i++)
                        {
                            foreach (String filename in files)
                            {
                                // Node i takes the first file whose path contains "_i_", for
                                // example "_2_" for node 2. If no file matches, that node is
                                // skipped and inputAwr ends up shorter than nodes.
                                if (filename.Contains("_" + i + "_"))
                                {
                                    awr10gPreProcessing(filename);
                                    inputAwr.Add(web.Load(filename));
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        Console.Out.WriteLine("Error to load  AWR file!");
                        return false;
                    }
                }
                else
                {
                    Console.Out.WriteLine("Error to load  AWR file!");
                    return false;
                }
            }

            try
            {
                // Only FileNotFoundException is caught, and db_info is required, so its absence
                // makes loading fail.
                inputDBInfo = web.Load(rootPath + "\\" + config.get("database.db_info", "db_info.html"));
            }
            catch (FileNotFoundException)
            {
                Console.Out.WriteLine("Error to load db_info file!");
                return false;
            }

            // cluster_info is required only for more than one node, matching createCRSNode.
            if (nodes > 1)
            {
                try
                {
                    inputClusterInfo = web.Load(rootPath + "\\" + config.get("database.cluster_info", "cluster_info.html"));
                }
                catch (FileNotFoundException)
                {
                    Console.Out.WriteLine("Error to load cluster_info file!");
                    return false;
                }
            }

            try
            {
                inputDiskUsageInfo = web.Load(rootPath + "\\" + config.get("database.disk_usage", "disk_usage.html"));
            }
            catch (FileNotFoundException)
            {
                Console.Out.WriteLine("Error to load disk usage file!");
                return false;
            }

            try
            {
                // The backup info page is optional. A missing file leaves it null, and only
                // db_info backup sets are reported.
                inputBackupInfo = web.Load(rootPath + "\\" + config.get("database.backup_info", "backup_info.html"));
            }
            catch (FileNotFoundException)
            {
                Console.Out.WriteLine("Backup info file not loaded!");
                inputBackupInfo = null;
            }
            return true;
        }
        /*===============================================================================================*/

        public static Boolean writeXML(Properties dbconfig, String xmlFileName)
        {
            // The config and root path are kept in static fields that every later method reads.
            config = dbconfig;
            // Without root_path, every file path becomes a backslash followed by the file name.
            rootPath = config.get("root_path", "");
            // The node count must be an integer string, because int.Parse throws on anything else.
            // "1" is passed when the key is absent.
            nodes = int.Parse(config.get("database.nodes", "1"));

            HtmlWeb web = new HtmlWeb();
            inputAwr = new List<HtmlAgilityPack.HtmlDocument>();

            // Any missing required file stops the run here, with nothing written.
            if ( !loadFiles(web)) return false;

            // Must run before validationCheck and createAWRNode, because both read isStandby and
            // release.
            setGeneralDatabaseProperties();

            //Create XML contents
            XmlNode xmldecl;
            // The declaration and root are added before validation. A failed validation leaves the
            // document in memory but not saved.
            xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.AppendChild(xmldecl);
            rootNode = doc.CreateElement("Report");
            doc.AppendChild(rootNode);

            // Validation runs after the properties are read, and if it fails no section is built
            // or saved.
            Boolean validation = validationCheck();

            if (!validation) {
                return false;
            };

            writeReportXML(xmlFileName);
            return true;
        }
        /*===============================================================================================*/
        public static void writeReportXML(String xmlFileName)
        {
            // Depends on the loading and properties done in writeXML. The order also sets the ids,
            // because createAWRNode and createDiskUsageNode advance the shared sectionIndex.
            createGeneralNodes();
            createAWRNode();
            createNodesFromDBInfoFile();
            createCRSNode();
            createDiskUsageNode();
            createAssessmentNodeNew();

            // Saves to xmlFileName, replacing any existing file with that name.
            doc.Save(xmlFileName);
        }
    }
}
