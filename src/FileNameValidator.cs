/*
 * A TextMeshPro input validator asset. It refuses any typed character that the platform reports as
 * invalid in a file name. Any other character is inserted at the caret, and the caret moves
 * forward.
 */
using System.IO;
using TMPro;
using UnityEngine;

[CreateAssetMenu(fileName = "FileNameValidator", menuName = "ScriptableObjects/FileNameValidator", order = 1)]
public class FileNameValidator : TMP_InputValidator
{
    private char[] _fileNameChars;

    public override char Validate(ref string text, ref int pos, char ch)
    {
        // The invalid set is fetched on the first keystroke and cached for later ones.
        if (_fileNameChars == null || _fileNameChars.Length == 0)
        {
            _fileNameChars = Path.GetInvalidFileNameChars();
        }

        bool isFileNameChar = false;

        for (int i = 0; i < _fileNameChars.Length; i++)
        {
            if (_fileNameChars[i] == ch)
            {
                isFileNameChar = true;
                break;
            }
        }

        if (isFileNameChar)
        {
            // Returning the null character refuses the keystroke, and text and pos stay unchanged.
            return (char)0;
        }

        text = text.Insert(pos, ch.ToString());
        ++pos;
        return ch;
    }
}
