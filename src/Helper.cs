using System;
using System.Windows;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Management;

namespace AimoFX
{
    /// <summary>
    /// Conversion helpers for colour arrays, JSON lists and bitmaps.
    /// </summary>
    static class Helper
    {
        /// <summary>
        /// returns the number of true values of the provided bool parameters
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static int CountTrue(params bool[] args)
        {
            return args.Count(t => t);
        }
        /// <summary>
        /// creates a new byte array from an existing color array
        /// </summary>
        /// <param name="colorArray"> the array to be converted to</param>
        /// <param name="colorSpace"> the color space that defines the byte representation of each color</param>
        /// <returns></returns>
        public static byte[] ConvertColorArrayToByteArray(Color[] colorArray, ColorSpace colorSpace)
        {
            // The output holds numChannels bytes per colour, in order, e.g. 10 colours with 3
            // channels give 30 bytes.
            int numChannels = colorSpace.NumberOfChannels();
            byte[] resultArr = new byte[colorArray.Length * numChannels];
            for (int i = 0; i < colorArray.Length; i++)
            {
                for (int j = 0; j < numChannels; j++)
                {
                    try
                    {
                        // A null entry leaves its bytes at zero and is reported, so the conversion
                        // continues.
                        resultArr[(i * numChannels) + j] = colorArray[i].ToByte(colorSpace)[j];
                    }
                    catch (ArgumentNullException)
                    {
                        Console.WriteLine("colorArray[{0}] is null: {1}", i, colorArray[i]);
                    }
                }
            }
            return resultArr;
        }

        /// <summary>
        /// Converts each JSON element with AsInt, keeping the element order.
        /// </summary>
        public static List<int> ToIntList(this SimpleJSON.JSONArray jArr)
        {
            var retVal = new List<int>();
            foreach (SimpleJSON.JSONData record in jArr)
            {
                retVal.Add(record.AsInt);
            }
            return retVal;
        }

        /// <summary>
        /// From a byte[] array and heigth and width create a System.Drawing.Image
        /// </summary>
        /// <param name="arr">Byte array containing the pixel data</param>
        /// <param name="width">Width of the frame</param>
        /// <param name="height">Height of the frame</param>
        /// <param name="fName">Filename (not used)</param>
        /// <returns></returns>
        public static System.Drawing.Image ImageFromRawBgraArray(this byte[] arr, int width, int height, string fName)
        {
            // The bytes are copied in one block from Scan0. At 4 bytes a pixel the rows have no
            // padding, and arr must not exceed width*height*4 bytes.
            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            Rectangle rect = new Rectangle(0, 0, width, height);
            BitmapData bmpData = bmp.LockBits(rect, ImageLockMode.ReadWrite, bmp.PixelFormat);
            IntPtr ptr = bmpData.Scan0;

            Marshal.Copy(arr, 0, ptr, arr.Length);
            bmp.UnlockBits(bmpData);
            return bmp;
            
        }
    }
}
