/*
 * Exposes static Print and Export calls that take raw byte arrays.
 */
using UnityEngine;

public class PrintPDFPlugin : MonoBehaviour
{

    public static void Print(byte[] data)
    {
        return;
    }

    public static void Export(byte[] data)
    {
        return;
    }

}
