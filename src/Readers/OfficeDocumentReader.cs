/*
 * Extracts plain text from Word, Excel and PowerPoint files in both Open XML and older binary
 * formats, and from RTF, for callers that use CanRead and ReadText. ReadText picks a
 * format-specific reader from the lowercased file extension. The Open XML readers walk the package
 * with the Open XML SDK, the legacy .xls and .ppt readers use NPOI, and .doc and .rtf go through
 * an IFilter-based FilterReader. Each reader builds its output in a StringBuilder and writes table
 * and sheet rows as tab-separated lines. Failures go to the optional logError callback, and the
 * return value is then null or an empty or partial string, depending on which reader failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace TormeRa.Readers
{
    // OfficeDocumentReader чете Microsoft Office документи - Word (DOCX), Excel (XLSX), PowerPoint (PPTX).
    // Използва Open XML SDK за обработка на файловете без нужда от инсталирани Office приложения.
    public class OfficeDocumentReader : IFileReader
    {
        /// <summary>
        /// Receives the file path and an error message. It may be null, so every call site invokes
        /// it with ?., and a null callback means errors are not reported anywhere.
        /// </summary>
        private readonly Action<string, string> _logError;
        
        // Лимити по подразбиране:
        private const int DEFAULT_MAX_ROWS = 100000;
        /// <summary>
        /// These caps are the default arguments of ReadXlsx. DEFAULT_MAX_ROWS is also the upper
        /// bound on a text record's byte length in ExtractTextFromPptBinary, so changing it affects
        /// both readers.
        /// </summary>
        private const int DEFAULT_MAX_CELLS_TOTAL = 500000;
        /// <summary>
        /// This is compared with StringBuilder.Length, so it caps characters, not bytes: 10 * 1024
        /// * 1024 = 10,485,760 characters.
        /// </summary>
        private const int DEFAULT_MAX_TEXT_LENGTH = 10 * 1024 * 1024;
        
        // SupportedExtensions съдържа поддържаните типове Office документи
        private static readonly HashSet<string> SupportedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "docx", "docm", "xlsx", "xlsm", "pptx", "doc", "xls", "ppt", "rtf"
        };

        // OfficeDocumentReader създава нова инстанция на Office reader-а с прихващане на грешките
        public OfficeDocumentReader(Action<string, string> logError)
        {
            _logError = logError;
        }

        // CanRead проверява дали reader-ът може да обработи файла по неговото разширение
        public bool CanRead(string fileExtension)
        {
            // The lookup ignores case, but the extension must not have its leading dot: "DOCX"
            // matches and ".docx" does not. ReadText strips the dot itself before choosing a
            // reader.
            return SupportedExtensions.Contains(fileExtension);
        }

        // ReadText чете текстово съдържание от поддържан Office документ
        public string ReadText(string filePath)
        {
            // Path.GetExtension gives text such as ".XLSM" or an empty string. Trimming the dot
            // and lowercasing produces the switch keys, so "Report.XLSM" becomes "xlsm", and a
            // path with no extension reaches the default branch.
            string extension = Path.GetExtension(filePath).TrimStart('.').ToLower();
            
            // Only ReadDocx, ReadPptx and ReadXls let exceptions escape, so a failure in one of
            // them becomes null here. The other readers catch their own errors and return an empty
            // or partial string. A null result therefore means either an unsupported extension or
            // a failure in one of those three.
            try
            {
                switch (extension)
                {
                    case "docx":
                    case "docm":
                        return ReadDocx(filePath);
                    case "xlsx":
                    case "xlsm":
                        return ReadXlsx(filePath);
                    case "pptx":
                        return ReadPptx(filePath);
                    case "doc":
                        return ReadDoc(filePath);
                    case "xls":
                        return ReadXls(filePath);
                    case "ppt":
                        return ReadPpt(filePath);
                    case "rtf":
                        return ReadRtf(filePath);
                    default:
                        // ReadText can be called without CanRead, so any extension outside the
                        // switch ends here as null.
                        return null;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message reaches the callback, not the exception type or stack
                // trace.
                _logError?.Invoke(filePath, ex.Message);
                return null;
            }
        }

        // ReadDocx чете текст от Word документ използвайки Open XML SDK
        private string ReadDocx(string filePath)
        {
            var sb = new StringBuilder();
            
            // The package is opened read-only (false), and the using block disposes it before the
            // built text is returned.
            using (WordprocessingDocument doc = WordprocessingDocument.Open(filePath, false))
            {
                // A missing part anywhere in this chain yields null. The body pass is then
                // skipped, but headers and footers are still read.
                Body body = doc.MainDocumentPart?.Document?.Body;
                if (body != null)
                {
                    // Обхождаме всички параграфи
                    // Paragraphs inside a table are read with their table below.
                    foreach (var paragraph in body.Descendants<Paragraph>().Where(p => !p.Ancestors<Table>().Any()))
                    {
                        // The resulting order is all non-table body paragraphs first, then every
                        // table, then headers, then footers. This order holds wherever the tables
                        // sit in the document.
                        string text = GetParagraphText(paragraph);
                        // Empty paragraphs are dropped, so blank lines in the document leave no
                        // blank lines in the output. Paragraphs made only of spaces are kept.
                        if (!string.IsNullOrEmpty(text))
                        {
                            sb.AppendLine(text);
                        }
                    }
                    
                    // Обхождаме таблиците
                    foreach (var table in body.Descendants<Table>())
                    {
                        // Each row becomes one tab-separated line. A cell's paragraphs are joined
                        // with single spaces, so a cell holding paragraphs "a" and "b" contributes
                        // "a b".
                        foreach (var row in table.Descendants<TableRow>())
                        {
                            var cellTexts = new List<string>();
                            foreach (var cell in row.Descendants<TableCell>())
                            {
                                var cellText = string.Join(" ", 
                                    cell.Descendants<Paragraph>().Select(p => GetParagraphText(p)));
                                cellTexts.Add(cellText);
                            }
                            // Rows whose cells are all empty or whitespace are skipped. A row with
                            // one non-empty cell keeps its empty cells as bare tabs: cells "",
                            // "x", "" give "\tx\t".
                            if (cellTexts.Any(c => !string.IsNullOrWhiteSpace(c)))
                            {
                                sb.AppendLine(string.Join("\t", cellTexts));
                            }
                        }
                    }
                }
                
                // Headers и Footers
                if (doc.MainDocumentPart?.HeaderParts != null)
                {
                    // Each header part is read after all body and table text, using the same
                    // empty-paragraph filter as the body.
                    foreach (var headerPart in doc.MainDocumentPart.HeaderParts)
                    {
                        foreach (var paragraph in headerPart.Header.Descendants<Paragraph>())
                        {
                            string text = GetParagraphText(paragraph);
                            if (!string.IsNullOrEmpty(text))
                            {
                                sb.AppendLine(text);
                            }
                        }
                    }
                }
                
                if (doc.MainDocumentPart?.FooterParts != null)
                {
                    // Footer parts come last, after every header part.
                    foreach (var footerPart in doc.MainDocumentPart.FooterParts)
                    {
                        foreach (var paragraph in footerPart.Footer.Descendants<Paragraph>())
                        {
                            string text = GetParagraphText(paragraph);
                            if (!string.IsNullOrEmpty(text))
                            {
                                sb.AppendLine(text);
                            }
                        }
                    }
                }
            }
            
            // Trim removes the final newline left by AppendLine and any leading whitespace from
            // the first kept line.
            return sb.ToString().Trim();
        }

        // GetParagraphText извлича текст от параграф
        private string GetParagraphText(Paragraph paragraph)
        {
            var sb = new StringBuilder();
            // Within each run, all Text elements are appended first, then one tab per TabChar,
            // then one newline per Break. The marks therefore land after the run's text, not
            // between its pieces: a run holding "a", a tab and "b" yields "ab\t".
            foreach (var run in paragraph.Descendants<Run>())
            {
                foreach (var text in run.Descendants<Text>())
                {
                    sb.Append(text.Text);
                }
                // Handle line breaks and tabs
                foreach (var tab in run.Descendants<TabChar>())
                {
                    sb.Append("\t");
                }
                foreach (var br in run.Descendants<Break>())
                {
                    sb.Append("\n");
                }
            }
            // A paragraph with no runs, or with runs that hold no text, tabs or breaks, returns an
            // empty string.
            return sb.ToString();
        }

        // ReadXlsx чете данни от Excel файл с оптимизация чрез SAX и лимити за защита
        private string ReadXlsx(string filePath, 
                                int maxRows = DEFAULT_MAX_ROWS, 
                                int maxCellsTotal = DEFAULT_MAX_CELLS_TOTAL, 
                                int maxTextLength = DEFAULT_MAX_TEXT_LENGTH)
        {
            // Each worksheet is streamed with OpenXmlReader instead of being loaded as a whole
            // DOM. Reading stops once any of three caps is hit: rows written, cells read, or
            // characters buffered.
            var sb = new StringBuilder();
            int rowCount = 0;
            int cellCount = 0;
            // Once set, this flag ends the current sheet's read loop, skips every later sheet,
            // suppresses that sheet's blank separator and causes the truncation marker to be
            // appended.
            bool limitReached = false;

            try
            {
                using (SpreadsheetDocument document = SpreadsheetDocument.Open(filePath, false))
                {
                    var workbookPart = document.WorkbookPart;
                    // A package without a workbook part yields an empty string rather than null.
                    if (workbookPart == null) return string.Empty;

                    // 1. Зареждане на Shared Strings в памет като индексиран масив (кеширане за SAX)
                    var sharedStrings = LoadSharedStringsOptimized(workbookPart);

                    // 2. Извличане на имената и ID-тата на всички листове от Workbook
                    var sheets = workbookPart.Workbook.Descendants<DocumentFormat.OpenXml.Spreadsheet.Sheet>().ToList();
                    // Maps each sheet's relationship id to its display name, and a nameless sheet
                    // maps to an empty string. Worksheet parts are visited in WorksheetParts
                    // order, not in the order of the Sheets list, and each part is labelled by
                    // looking up its id here.
                    var sheetNames = sheets.ToDictionary(s => s.Id.Value, s => s.Name?.Value ?? "");

                    // 3. Обработка на всеки WorksheetPart чрез SAX (OpenXmlReader)
                    foreach (var worksheetPart in workbookPart.WorksheetParts)
                    {
                        if (limitReached) break;

                        // Добавяне на името на листа преди съдържанието му
                        string relId = workbookPart.GetIdOfPart(worksheetPart);
                        // A part with no name or no matching id gets no heading line, so its rows
                        // follow the previous sheet's blank separator directly.
                        if (sheetNames.TryGetValue(relId, out string sheetName) && !string.IsNullOrEmpty(sheetName))
                        {
                            sb.AppendLine(sheetName);
                        }

                        using (OpenXmlReader reader = OpenXmlReader.Create(worksheetPart))
                        {
                            var rowCells = new List<string>();

                            // Read visits start and end nodes in document order. A Row's start and
                            // end nodes bracket the Cell start nodes that belong to that row.
                            while (reader.Read())
                            {
                                // Проверка на лимити на всяка стъпка
                                if (rowCount >= maxRows || cellCount >= maxCellsTotal || sb.Length >= maxTextLength)
                                {
                                    // The caps are checked before each node, so a row still being
                                    // collected when a cap is reached is dropped rather than
                                    // written half-filled. With maxRows = 2, reading stops at the
                                    // first node after the second non-empty row is written.
                                    limitReached = true;
                                    break;
                                }

                                if (reader.ElementType == typeof(DocumentFormat.OpenXml.Spreadsheet.Row))
                                {
                                    if (reader.IsStartElement)
                                    {
                                        // The list is cleared at each row start so cells from the
                                        // previous row never carry over.
                                        rowCells.Clear();
                                    }
                                    else if (reader.IsEndElement)
                                    {
                                        // Изрязване на излишни празни стойности в края на реда
                                        while (rowCells.Count > 0 && string.IsNullOrEmpty(rowCells[rowCells.Count - 1]))
                                        {
                                            // Only trailing empty values are removed. Cells are
                                            // kept in the order they appear in the XML, not placed
                                            // by their column reference, so columns absent from
                                            // the file produce no empty slots.
                                            rowCells.RemoveAt(rowCells.Count - 1);
                                        }

                                        // rowCount counts only rows that were written, so blank
                                        // rows do not use up the maxRows budget. cellCount counts
                                        // every cell read, whether empty or not.
                                        if (rowCells.Any(v => !string.IsNullOrEmpty(v)))
                                        {
                                            sb.AppendLine(string.Join("\t", rowCells));
                                            rowCount++;
                                        }
                                    }
                                }
                                else if (reader.ElementType == typeof(DocumentFormat.OpenXml.Spreadsheet.Cell) && reader.IsStartElement)
                                {
                                    // LoadCurrentElement materialises only this cell's subtree,
                                    // which is enough for GetCellValue to read the value, data
                                    // type and inline string.
                                    DocumentFormat.OpenXml.Spreadsheet.Cell cell = (DocumentFormat.OpenXml.Spreadsheet.Cell)reader.LoadCurrentElement();
                                    string val = GetCellValue(cell, sharedStrings);
                                    // GetCellValue already returns an empty string for cells
                                    // without a value. The coalescing keeps null out of the list
                                    // in any case.
                                    rowCells.Add(val ?? string.Empty); 
                                    cellCount++;
                                }
                            }
                        }

                        if (!limitReached)
                        {
                            // Each fully read sheet is followed by a blank line. The last one is
                            // removed by the Trim on return, unless truncation or an exception
                            // intervenes.
                            sb.AppendLine(); // Разделяне на листовете
                        }
                    }
                }

                if (limitReached)
                {
                    sb.AppendLine();
                    // The marker comes after a blank line and carries the written-row and
                    // read-cell counts at the moment reading stopped.
                    sb.AppendLine($"[... Прекъснато: достигнат лимит (редове: {rowCount}, клетки: {cellCount}) ...]");
                }
            }
            catch (Exception ex)
            {
                _logError?.Invoke(filePath, $"ReadXlsx SAX error: {ex.Message}");
                // On failure the partial text is returned untrimmed and without a truncation
                // marker.
                return sb.ToString(); // Връщаме частичния резултат вместо празен низ
            }

            return sb.ToString().Trim();
        }

        // LoadSharedStringsOptimized зарежда SST таблицата като кеширан индекс масив
        private string[] LoadSharedStringsOptimized(WorkbookPart workbookPart)
        {
            // A workbook without a shared-string table yields null, and GetCellValue checks for
            // null before indexing.
            SharedStringTablePart sharedStringTablePart = workbookPart.SharedStringTablePart;
            if (sharedStringTablePart == null)
            {
                return null;
            }

            var indexedStrings = new List<string>();
            using (OpenXmlReader reader = OpenXmlReader.Create(sharedStringTablePart))
            {
                while (reader.Read())
                {
                    if (reader.ElementType == typeof(DocumentFormat.OpenXml.Spreadsheet.SharedStringItem) && reader.IsStartElement)
                    {
                        DocumentFormat.OpenXml.Spreadsheet.SharedStringItem ssi = (DocumentFormat.OpenXml.Spreadsheet.SharedStringItem)reader.LoadCurrentElement();
                        // Items are added in file order, so an array position equals the numeric
                        // index stored in shared-string cells: the third item read answers a cell
                        // value of "2".
                        indexedStrings.Add(GetSharedStringText(ssi));
                    }
                }
            }

            return indexedStrings.ToArray();
        }

        // GetSharedStringText извлича текста от shared string item (включително rich text)
        private string GetSharedStringText(DocumentFormat.OpenXml.Spreadsheet.SharedStringItem item)
        {
            var sb = new StringBuilder();
            // Concatenating every Text descendant covers plain items and rich-text items split
            // over several runs: runs "Hel" and "lo" give "Hello".
            foreach (var text in item.Descendants<DocumentFormat.OpenXml.Spreadsheet.Text>())
            {
                sb.Append(text.Text);
            }
            return sb.ToString();
        }

        // GetCellValue извлича стойността от клетка в Excel
        private string GetCellValue(DocumentFormat.OpenXml.Spreadsheet.Cell cell, string[] sharedStrings)
        {
            // A null cell also reaches this branch and yields an empty string through the
            // null-conditional chain.
            if (cell?.CellValue == null)
            {
                // An inline string cell keeps its text in <is>, with no value child.
                return cell?.InlineString?.InnerText ?? string.Empty;
            }

            // The raw text is the result for every branch below that does not return. That
            // includes shared-string indexes that cannot be resolved, which then come out as the
            // index number itself.
            string value = cell.CellValue.Text;

            // Проверяваме дали е bool, shared string или друг тип
            if (cell.DataType != null && cell.DataType.HasValue)
            {
                DocumentFormat.OpenXml.Spreadsheet.CellValues cellType = cell.DataType.Value;
                if (cellType == DocumentFormat.OpenXml.Spreadsheet.CellValues.SharedString)
                {
                    // Shared string - вземаме от SST кеша
                    if (int.TryParse(value, out int ssid) && sharedStrings != null && ssid < sharedStrings.Length)
                    {
                        // For a shared-string cell whose value is "5", this returns the sixth
                        // cached string.
                        return sharedStrings[ssid];
                    }
                }
                else if (cellType == DocumentFormat.OpenXml.Spreadsheet.CellValues.Boolean)
                {
                    // Any value other than "1" is reported as FALSE, including "0" and unexpected
                    // text.
                    return value == "1" ? "TRUE" : "FALSE";
                }
                else if (cellType == DocumentFormat.OpenXml.Spreadsheet.CellValues.Date)
                {
                    if (double.TryParse(value, out double dateVal))
                    {
                        try
                        {
                            // FromOADate throws for serials outside its range, and the catch then
                            // returns the raw value. A value that does not parse as a double skips
                            // this block and is also returned raw.
                            DateTime dt = DateTime.FromOADate(dateVal);
                            return dt.ToString("yyyy-MM-dd");
                        }
                        catch
                        {
                            return value;
                        }
                    }
                }
                else if (cellType == DocumentFormat.OpenXml.Spreadsheet.CellValues.InlineString)
                {
                    // This branch is reached only when an inline-string cell also has a value
                    // element. Cells without a value element returned earlier.
                    DocumentFormat.OpenXml.Spreadsheet.InlineString inlineStr = cell.InlineString;
                    if (inlineStr != null)
                    {
                        return inlineStr.InnerText;
                    }
                }
            }
            
            // Връщаме стойността като текст (болшинство от Number/General клетки)
            return value;
        }

        // ReadPptx чете текст от PowerPoint презентация
        private string ReadPptx(string filePath)
        {
            // The output has one block per resolvable slide, headed by a marker with a running
            // number. All speaker notes follow after the last slide, with no slide markers.
            var sb = new StringBuilder();
            
            using (PresentationDocument presentationDocument = PresentationDocument.Open(filePath, false))
            {
                PresentationPart presentationPart = presentationDocument.PresentationPart;
                if (presentationPart == null)
                {
                    return string.Empty;
                }
                
                // Взимаме списъка със слайдове
                var slideIdList = presentationPart.Presentation?.SlideIdList?.ChildElements;
                // Because of the null-conditional access, ChildElements arrives here as a nullable
                // value. HasValue is false when the presentation element or its slide list is
                // missing, and such a file yields an empty string.
                if (!slideIdList.HasValue)
                {
                    return string.Empty;
                }
                
                // Обхождаме всеки слайд
                int slideNumber = 1;
                foreach (DocumentFormat.OpenXml.Presentation.SlideId slideId in slideIdList.Value.OfType<DocumentFormat.OpenXml.Presentation.SlideId>())
                {
                    // A relationship target that is not a SlidePart becomes null through the cast.
                    // That slide is skipped and uses up no slide number.
                    SlidePart slidePart = presentationPart.GetPartById(slideId.RelationshipId) as SlidePart;
                    if (slidePart?.Slide != null)
                    {
                        // slideNumber counts only slides that produced a block, so it gives a
                        // slide's position among the readable slides.
                        sb.AppendLine($"--- Slide {slideNumber} ---");
                        
                        // Обхождаме всички Shape-ове
                        foreach (var shape in slidePart.Slide.Descendants<DocumentFormat.OpenXml.Presentation.Shape>())
                        {
                            // Обхождаме Text Body
                            var textBody = shape.TextBody;
                            // Text is collected from Shape elements only. Tables are handled by
                            // the separate pass below, and their text is not collected here.
                            if (textBody != null)
                            {
                                foreach (var paragraph in textBody.Descendants<DocumentFormat.OpenXml.Drawing.Paragraph>())
                                {
                                    string text = GetDrawingParagraphText(paragraph);
                                    // Whitespace-only paragraphs are skipped, which is a stricter
                                    // filter than the Word reader's empty-string check.
                                    if (!string.IsNullOrWhiteSpace(text))
                                    {
                                        sb.AppendLine(text);
                                    }
                                }
                            }
                        }
                        
                        // Обхождаме таблиците
                        foreach (var drawingTable in slidePart.Slide.Descendants<DocumentFormat.OpenXml.Drawing.Table>())
                        {
                            foreach (var tr in drawingTable.Descendants<DocumentFormat.OpenXml.Drawing.TableRow>())
                            {
                                var cellTexts = new List<string>();
                                foreach (var tc in tr.Descendants<DocumentFormat.OpenXml.Drawing.TableCell>())
                                {
                                    // Each paragraph in a cell is followed by a space and the
                                    // whole cell is trimmed, so paragraphs "a" and "b" give "a b".
                                    // Cells are then joined with tabs, as in the Word reader.
                                    StringBuilder cellSb = new StringBuilder();
                                    foreach (var p in tc.Descendants<DocumentFormat.OpenXml.Drawing.Paragraph>())
                                    {
                                        cellSb.Append(GetDrawingParagraphText(p));
                                        cellSb.Append(" ");
                                    }
                                    cellTexts.Add(cellSb.ToString().Trim());
                                }
                                if (cellTexts.Any(c => !string.IsNullOrWhiteSpace(c)))
                                {
                                    sb.AppendLine(string.Join("\t", cellTexts));
                                }
                            }
                        }
                        
                        // A blank line separates slides, and the final Trim removes the last one
                        // unless notes follow.
                        sb.AppendLine();
                        slideNumber++;
                    }
                }
                
                // Обхождаме бележките (Notes slides)
                foreach (DocumentFormat.OpenXml.Presentation.SlideId slideId in slideIdList.Value.OfType<DocumentFormat.OpenXml.Presentation.SlideId>())
                {
                    // This second pass over the same slide list keeps notes apart from slide text.
                    // Notes are written in slide order, but nothing ties them to their slide.
                    SlidePart slidePart = presentationPart.GetPartById(slideId.RelationshipId) as SlidePart;
                    if (slidePart?.NotesSlidePart?.NotesSlide != null)
                    {
                        foreach (var paragraph in slidePart.NotesSlidePart.NotesSlide.Descendants<DocumentFormat.OpenXml.Drawing.Paragraph>())
                        {
                            string text = GetDrawingParagraphText(paragraph);
                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                sb.AppendLine(text);
                            }
                        }
                    }
                }
            }
            
            return sb.ToString().Trim();
        }

        // GetDrawingParagraphText извлича текст от Drawing параграф (за PPTX)
        private string GetDrawingParagraphText(DocumentFormat.OpenXml.Drawing.Paragraph paragraph)
        {
            var sb = new StringBuilder();
            foreach (var run in paragraph.Descendants<DocumentFormat.OpenXml.Drawing.Run>())
            {
                // Only Run elements are visited, and only the first Text child of each. Breaks
                // between runs add nothing, so runs "Hello" and "world" separated by a break yield
                // "Helloworld".
                DocumentFormat.OpenXml.Drawing.Text text = run.GetFirstChild<DocumentFormat.OpenXml.Drawing.Text>();
                if (text != null)
                {
                    sb.Append(text.Text);
                }
            }
            return sb.ToString();
        }

        // ReadDoc чете текст от стар Word документ (.doc) чрез IFilter
        private string ReadDoc(string filePath)
        {
            // FilterReader reads the file's text through IFilter, and ReadToEnd returns all of it
            // at once. Any exception is logged and turned into an empty string.
            try
            {
                // Използваме IFilter (работи с .doc чрез Win32 API)
                using (TextReader reader = new EPocalipse.IFilter.FilterReader(filePath))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                _logError?.Invoke(filePath, $"ReadDoc error: {ex.Message}");
                return string.Empty;
            }
        }

        // ReadXls чете данни от стар Excel файл (.xls) с NPOI библиотека
        private string ReadXls(string filePath)
        {
            var sb = new StringBuilder();
            
            // FileShare.ReadWrite lets the file be opened even while another process has it open
            // for writing.
            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // HSSFWorkbook loads the whole workbook into memory. Unlike ReadXlsx, this reader
                // has no row, cell or size caps.
                var workbook = new NPOI.HSSF.UserModel.HSSFWorkbook(fileStream);
                
                for (int sheetNum = 0; sheetNum < workbook.NumberOfSheets; sheetNum++)
                {
                    var sheet = workbook.GetSheetAt(sheetNum);
                    // Every non-null sheet gets its name on a line before its rows and a blank
                    // line after them, even when it has no rows.
                    if (sheet == null) continue;
                    
                    // Название на листа
                    sb.AppendLine(sheet.SheetName);
                    
                    // Обхождаме всички редове
                    for (int rowNum = 0; rowNum <= sheet.LastRowNum; rowNum++)
                    {
                        // Rows absent from the file come back null and are skipped, so gaps
                        // between rows leave no blank lines.
                        var row = sheet.GetRow(rowNum);
                        if (row == null) continue;
                        
                        var rowValues = new List<string>();
                        // LastCellNum is one past the last cell's index, or -1 for a row with no
                        // cells, in which case the loop does not run. Cells are fetched by index,
                        // so missing cells become empty strings and columns stay aligned: cells in
                        // A and C give "a\t\tc".
                        for (int colNum = 0; colNum < row.LastCellNum; colNum++)
                        {
                            var cell = row.GetCell(colNum);
                            string cellValue = GetNpoiCellValueAsString(cell);
                            rowValues.Add(cellValue);
                        }
                        
                        // Премахваме trailing празни клетки
                        while (rowValues.Count > 0 && string.IsNullOrEmpty(rowValues[rowValues.Count - 1]))
                        {
                            // Trailing empty strings are removed before the emptiness test, so a
                            // row of blank cells ends up with no values and is not written.
                            rowValues.RemoveAt(rowValues.Count - 1);
                        }
                        
                        if (rowValues.Count > 0)
                        {
                            if (rowValues.Any(v => !string.IsNullOrEmpty(v)))
                            {
                                sb.AppendLine(string.Join("\t", rowValues));
                            }
                        }
                    }
                    
                    sb.AppendLine();
                }
            }
            
            // Unlike the other readers, this result is not trimmed, so it ends with the last
            // sheet's blank line.
            return sb.ToString();
        }

        // GetNpoiCellValueAsString извлича стойността от NPOI клетка като текст
        private string GetNpoiCellValueAsString(NPOI.SS.UserModel.ICell cell)
        {
            // GetCell returns null for a column that has no cell in the row, and such a cell
            // becomes an empty string.
            if (cell == null)
            {
                return string.Empty;
            }
            
            switch (cell.CellType)
            {
                case NPOI.SS.UserModel.CellType.String:
                    return cell.StringCellValue;
                case NPOI.SS.UserModel.CellType.Numeric:
                    // Numbers with a date format are written with both date and time, which is
                    // longer than the date-only form from GetCellValue.
                    if (NPOI.SS.UserModel.DateUtil.IsCellDateFormatted(cell))
                    {
                        try
                        {
                            // DateCellValue is nullable, and .Value throws when it is null. The
                            // catch turns that case, and any conversion error, into an empty
                            // string.
                            DateTime dateValue = cell.DateCellValue.Value;
                            return dateValue.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        catch
                        {
                            return string.Empty;
                        }
                    }
                    // double.ToString uses the current culture, so the decimal separator depends
                    // on the thread's culture: 3.5 becomes "3,5" under a culture that uses a
                    // comma.
                    return cell.NumericCellValue.ToString();
                case NPOI.SS.UserModel.CellType.Boolean:
                    // bool.ToString yields "True" or "False", unlike the upper-case TRUE and FALSE
                    // from GetCellValue.
                    return cell.BooleanCellValue.ToString();
                case NPOI.SS.UserModel.CellType.Formula:
                    // Опитваме да вземем стойността от формулата
                    try
                    {
                        // A formula cell is reported by its cached result, not recalculated. The
                        // result is formatted by the same rules as a plain cell of that type.
                        switch (cell.CachedFormulaResultType)
                        {
                            case NPOI.SS.UserModel.CellType.String:
                                return cell.StringCellValue;
                            case NPOI.SS.UserModel.CellType.Numeric:
                                if (NPOI.SS.UserModel.DateUtil.IsCellDateFormatted(cell))
                                {
                                    try
                                    {
                                        DateTime dateValue = cell.DateCellValue.Value;
                                        return dateValue.ToString("yyyy-MM-dd HH:mm:ss");
                                    }
                                    catch
                                    {
                                        return string.Empty;
                                    }
                                }
                                return cell.NumericCellValue.ToString();
                            case NPOI.SS.UserModel.CellType.Boolean:
                                return cell.BooleanCellValue.ToString();
                            default:
                                // Cached results of other types, such as errors, fall back to
                                // NPOI's own string form of the cell.
                                return cell.ToString();
                        }
                    }
                    catch
                    {
                        // If reading the cached result throws, the formula text itself is
                        // returned.
                        return cell.CellFormula;
                    }
                case NPOI.SS.UserModel.CellType.Blank:
                case NPOI.SS.UserModel.CellType.Error:
                    // Error cells yield an empty string rather than an error code.
                    return string.Empty;
                default:
                    return cell.ToString();
            }
        }

        // ReadPpt чете текст от стар PowerPoint презентация (.ppt)
        private string ReadPpt(string filePath)
        {
            // Opens the file as an OLE2 compound file with NPOI's POIFS and copies the "PowerPoint
            // Document" stream into a byte array. It then scans the bytes for text records and
            // tidies the result. Any failure is logged and gives an empty string.
            var sb = new StringBuilder();
            
            try
            {
                // Използваме NPOI за OLE2 файлове и четем PowerPoint Document stream
                using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var poiFs = new NPOI.POIFS.FileSystem.POIFSFileSystem(fileStream);
                    var root = poiFs.Root;
                    
                    // A container without this stream produces an empty string and logs nothing.
                    if (root.HasEntry("PowerPoint Document"))
                    {
                        var pptDoc = (NPOI.POIFS.FileSystem.DocumentEntry)root.GetEntry("PowerPoint Document");
                        // The buffer is sized to the stream's declared size, and ReadFully fills
                        // it before any parsing starts.
                        byte[] buffer = new byte[pptDoc.Size];
                        
                        using (var docStream = new NPOI.POIFS.FileSystem.DocumentInputStream(pptDoc))
                        {
                            docStream.ReadFully(buffer);
                        }
                        
                        string extractedText = ExtractTextFromPptBinary(buffer);
                        sb.Append(extractedText);
                    }
                    
                    poiFs.Close();
                }
                
                string result = sb.ToString().Trim();
                // The text is trimmed before CleanPptText, which trims again after its own
                // replacements.
                return CleanPptText(result);
            }
            catch (Exception ex)
            {
                _logError?.Invoke(filePath, $"ReadPpt error: {ex.Message}");
                return string.Empty;
            }
        }

        // ExtractTextFromPptBinary извлича текст от PowerPoint binary structure
        private string ExtractTextFromPptBinary(byte[] data)
        {
            // Text is found by scanning for record headers rather than walking the record tree, so
            // text records nested inside container records are found as well.
            var sb = new StringBuilder();
            // HashSet за дедупликация на повтарящи се текстове
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            
            // PowerPoint binary format (.ppt):
            // Record types: 
            // - 0xFA0 = TextCharsAtom (Unicode text)
            // - 0xFA8 = TextBytesAtom (ANSI text)
            // - 0xFBA = Unicode text
            
            int pos = 0;
            // The loop stops while at least nine bytes still remain, so a record header in the
            // last eight bytes is never read.
            while (pos < data.Length - 8)
            {
                // Всеки record: [ver/instance (2 bytes)][type (2 bytes)][length (4 bytes)][data]
                // Read type and length
                int recordType = data[pos + 2] | (data[pos + 3] << 8);
                // Both fields are little-endian. Header bytes 00 00 A0 0F 0A 00 00 00 give
                // recordType 0xFA0 and recordLength 10, which is five UTF-16 characters. A length
                // with the top bit set becomes negative and fails the > 0 test.
                int recordLength = data[pos + 4] | (data[pos + 5] << 8) | (data[pos + 6] << 16) | (data[pos + 7] << 24);
                
                // TextCharsAtom (0xFA0) - Unicode text
                if (recordType == 0xFA0 && recordLength > 0 && recordLength < DEFAULT_MAX_ROWS)
                {
                    // Only lengths from 1 to 99,999 bytes are accepted, with DEFAULT_MAX_ROWS as
                    // the bound. A header that fails this test is passed over like any other byte.
                    int dataStart = pos + 8;
                    // dataEnd is clamped to the buffer, so a record that claims more bytes than
                    // remain decodes only the bytes that exist.
                    int dataEnd = Math.Min(dataStart + recordLength, data.Length);
                    if (dataEnd > dataStart)
                    {
                        // Decoding errors are swallowed, so a failing record is left out and the
                        // scan continues after its data.
                        try
                        {
                            string text = Encoding.Unicode.GetString(data, dataStart, dataEnd - dataStart);
                            text = CleanExtractedText(text);
                            // A text is kept only if it is not blank, is longer than one character
                            // and has not been seen before, compared without regard to case. So
                            // "Title" and "TITLE" appear once, and single characters never appear.
                            if (!string.IsNullOrWhiteSpace(text) && text.Length > 1 && !seen.Contains(text))
                            {
                                seen.Add(text);
                                sb.AppendLine(text);
                            }
                        }
                        catch { }
                    }
                    // After a matched record, the scan jumps past its data. Every unmatched
                    // position advances by one byte, so headers are matched at any offset, not
                    // only at record boundaries.
                    pos = dataEnd;
                }
                // TextBytesAtom (0xFA8) - ANSI/Win1251 text
                else if (recordType == 0xFA8 && recordLength > 0 && recordLength < DEFAULT_MAX_ROWS)
                {
                    int dataStart = pos + 8;
                    int dataEnd = Math.Min(dataStart + recordLength, data.Length);
                    if (dataEnd > dataStart)
                    {
                        try
                        {
                            // The bytes are decoded as code page 1251 first. If no resulting
                            // character falls in the Cyrillic block U+0400 to U+04FF, the same
                            // bytes are decoded again as code page 1252.
                            string text = Encoding.GetEncoding(1251).GetString(data, dataStart, dataEnd - dataStart);
                            // Провери дали съдържа кирилица
                            if (!text.Any(c => c >= 0x0400 && c <= 0x04FF))
                            {
                                // Опитай cp1252
                                text = Encoding.GetEncoding(1252).GetString(data, dataStart, dataEnd - dataStart);
                            }
                            text = CleanExtractedText(text);
                            if (!string.IsNullOrWhiteSpace(text) && text.Length > 1 && !seen.Contains(text))
                            {
                                seen.Add(text);
                                sb.AppendLine(text);
                            }
                        }
                        catch { }
                    }
                    pos = dataEnd;
                }
                // 0xFBA - Unicode текст
                else if (recordType == 0xFBA && recordLength > 0 && recordLength < DEFAULT_MAX_ROWS)
                {
                    // These records get the same UTF-16 decoding, filters and deduplication as
                    // 0xFA0 records.
                    int dataStart = pos + 8;
                    int dataEnd = Math.Min(dataStart + recordLength, data.Length);
                    if (dataEnd > dataStart)
                    {
                        try
                        {
                            string text = Encoding.Unicode.GetString(data, dataStart, dataEnd - dataStart);
                            text = CleanExtractedText(text);
                            if (!string.IsNullOrWhiteSpace(text) && text.Length > 1 && !seen.Contains(text))
                            {
                                seen.Add(text);
                                sb.AppendLine(text);
                            }
                        }
                        catch { }
                    }
                    pos = dataEnd;
                }
                else
                {
                    // No accepted header starts here, so the scan moves on by one byte.
                    pos++;
                }
            }
            
            return sb.ToString();
        }

        // CleanExtractedText премахва контролните знаци, без редовете и табулациите
        private string CleanExtractedText(string text)
        {
            // Null and empty input both give an empty string.
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }

            var result = new StringBuilder();
            foreach (char c in text)
            {
                // Оставяме само видимите символи и празна интервали/разделители
                if (c == 0x0D || c == 0x0A || c == 0x09 || !char.IsControl(c))
                {
                    // Carriage return, line feed and tab are kept, every other control character
                    // is dropped, and the result is trimmed at both ends.
                    result.Append(c);
                }
            }
            return result.ToString().Trim();
        }

        // CleanPptText почиства текста от PPT
        private string CleanPptText(string text)
        {
            // Null or empty text yields an empty string before either regex runs.
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            // Свиваме три и повече последователни нови реда до два
            text = System.Text.RegularExpressions.Regex.Replace(text, @"\n{3,}", "\n\n");
            // Изчистваме редовете, съдържащи само интервали
            text = System.Text.RegularExpressions.Regex.Replace(text, @"^\s+$", "", System.Text.RegularExpressions.RegexOptions.Multiline);
            
            return text.Trim();
        }

        // ReadRtf чете текст от RTF документ (Rich Text Format) чрез IFilter и Win32
        private string ReadRtf(string filePath)
        {
            // IFilter is tried first. If it throws, the error is logged and the raw file is passed
            // to ExtractPlainTextFromRtf. An empty string results only when that second attempt
            // also fails.
            try
            {
                // Използваме вграден IFilter (FilterReader) който зарежда системен RTF филтър
                using (TextReader reader = new EPocalipse.IFilter.FilterReader(filePath))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                // В случай на пропадок на IFilter пробваме директен прост RTF стриппер
                _logError?.Invoke(filePath, $"ReadRtf error: {ex.Message}");
                try
                {
                    // The whole file is loaded as one string for the character-by-character
                    // stripper.
                    string content = File.ReadAllText(filePath);
                    return ExtractPlainTextFromRtf(content);
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        // ExtractPlainTextFromRtf премахва RTF контролни думи и скоби, за да извлече чист текст
        private string ExtractPlainTextFromRtf(string rtfContent)
        {
            if (string.IsNullOrEmpty(rtfContent))
            {
                return string.Empty;
            }

            // A single pass tracks whether a control word is being skipped and the current brace
            // depth. Text is kept only at depth 0 or 1, so nested groups such as font tables are
            // dropped.
            var sb = new StringBuilder();
            bool inControlWord = false;
            bool inBinaryData = false;
            int braceDepth = 0;

            for (int i = 0; i < rtfContent.Length; i++)
            {
                char c = rtfContent[i];

                // A backslash starts either an escaped literal or a control word. A backslash that
                // is the last character of the input falls through and is treated as ordinary
                // text.
                if (c == '\\' && i + 1 < rtfContent.Length)
                {
                    char next = rtfContent[i + 1];
                    // \\, \{ and \} each produce the literal character, and i++ skips it so it is
                    // not read again as markup.
                    if (next == '\\' || next == '{' || next == '}')
                    {
                        sb.Append(next);
                        i++;
                        continue;
                    }
                    // The backslash itself is dropped, and the control word's letters are consumed
                    // on the following iterations.
                    inControlWord = true;
                    continue;
                }

                if (inControlWord)
                {
                    // Letters, digits and '-' belong to the control word, which covers numeric
                    // parameters such as \fs24 or \li-360.
                    if (char.IsLetterOrDigit(c) || c == '-')
                    {
                        continue;
                    }
                    else
                    {
                        inControlWord = false;
                        // A single space after a control word is its delimiter and is swallowed.
                        // Any other terminating character is handled below as text or as a brace.
                        if (c == ' ')
                        {
                            continue;
                        }
                    }
                }

                // In "{\rtf1 Hello {\fonttbl x}}", "\rtf1 " is skipped and "Hello " is kept at
                // depth 1. "\fonttbl " is skipped, and "x" is dropped at depth 2, so the result is
                // "Hello".
                if (c == '{')
                {
                    braceDepth++;
                }
                else if (c == '}')
                {
                    braceDepth--;
                }
                else if (braceDepth == 0 || (braceDepth == 1 && !inBinaryData))
                {
                    sb.Append(c);
                }
            }

            // Newlines in the RTF source are ordinary characters here and are kept, while \par
            // control words vanish, so line breaks in the output follow the source layout.
            return sb.ToString().Trim();
        }
    }
}
