/*
 * Parses CSV text into a string grid indexed [column, row]: SplitCsvGrid drops empty lines and
 * splits each remaining line with SplitCsvLine's regex, and DebugOutputGrid logs a grid row by
 * row.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class CSVReader
{


    public static void DebugOutputGrid(string[,] grid)
    {
        string textOutput = string.Empty;
        // GetUpperBound gives the last index, so the spare column and row that SplitCsvGrid
        // allocates are skipped.
        for (int y = 0; y < grid.GetUpperBound(1); y++)
        {
            for (int x = 0; x < grid.GetUpperBound(0); x++)
            {

                textOutput += grid[x, y];
                textOutput += "|";
            }
            textOutput += "\n";
        }
        Debug.Log(textOutput);
    }

    /// <summary>
    /// CSVファイル(Jaggedだから気を付けてね）を2次元配列として処理
    /// </summary>
    public static string[,] SplitCsvGrid(string csvText)
    {
        csvText = csvText.Trim().Replace("\r", string.Empty) + "\n"; //改行コードをサニタイズ

        var lines = csvText.Split('\n');

        var resultString = new List<string>();
        int width = 0;
        int height = lines.Length;


        for (var i = 0; i < lines.Length; i++)
        {
            if (!string.IsNullOrEmpty(lines[i]))
            {
                string[] splitLine = SplitCsvLine(lines[i]);
                width = Mathf.Max(width, splitLine.Length); //最大の列を算出
                resultString.Add(lines[i]);
            }
        }
        // There is one spare column and row, and fields missing from short rows stay null, so
        // lines "a,b" and "c" leave [1,1] null.
        string[,] outputResult = new string[width+1, resultString.Count+1];
        for (var i = 0; i < resultString.Count; i++)
        {
            string[] splitLine = SplitCsvLine(resultString[i]);
            for (int j = 0; j < splitLine.Length; j++)
            {
                outputResult[j, i] = splitLine[j];
                // Turns the doubled quotes the regex leaves inside quoted fields into single
                // quotes.
                outputResult[j, i] = outputResult[j, i].Replace("\"\"", "\"");//サニタイズ
            }
        }
        return outputResult;
    }


    /// <summary>
    /// CSVに1行を配列に分割する
    /// </summary>
    public static string[] SplitCsvLine(string line)
    {
        // Each match is one field and its comma; surrounding quotes are dropped and the lookahead
        // yields empty fields, so "a,,b" gives a, empty, b.
        return (from System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(line,
        @"(((?<x>(?=[,\r\n]+))|""(?<x>([^""]|"""")+)""|(?<x>[^,\r\n]+)),?)",
        System.Text.RegularExpressions.RegexOptions.ExplicitCapture)
                select m.Groups[1].Value).ToArray();
    }
}
