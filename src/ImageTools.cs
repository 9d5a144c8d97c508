using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Belveza.Imaging.Barcode
{
    /// <summary>
    ///  Provides functions for miscellaneous operations on image files
    /// </summary>
    public static class ImageTools
    {
	    /// <summary>
	    /// Name of the file written by the last clipping operation
	    /// </summary>
	    public static string LastOutputFileName = string.Empty;

		/// <summary>
		/// Clips pages of the passed array of raster images
		/// </summary>
		/// <param name="options">Input files, output file and handling of invalid files</param>
	    public static void ClipPages(ClipPagesOptions options)
		{
            // The merged TIFF is first written under a unique name in the TMP folder and only
            // moved to the requested output name once every page has been added.
            string tempFileName = System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("TMP"),
                                                         System.Guid.NewGuid() + "_" +
                                                         DateTime.Now.ToFileTimeUtc() + ".tif");     //created temp filename in local paths
            // Slot 0 holds the save flag and slot 1 the compression, and both are refilled for
            // every frame written.
            EncoderParameters ep = new EncoderParameters(2);
			Image newImage=null;
			Image appendImage = null;
            
            List<string> missingFiles = new List<string>();

            // A GUID-based name should never collide, but any leftover file is made writable and
            // removed so Save can create it fresh.
            if (System.IO.File.Exists(tempFileName))
			{
				System.IO.File.SetAttributes(tempFileName, System.IO.FileAttributes.Normal);
				System.IO.File.Delete(tempFileName);
			}

            // All inputs are checked before any work starts, so a missing file fails the whole
            // call and lists every missing name, not just the first.
            for (int i = 0; i < options.InputFileNames.Length; i++)
            {
                if (!File.Exists(options.InputFileNames[i]))
                {
                    missingFiles.Add(options.InputFileNames[i]);
                }
            }

            if (missingFiles.Count > 0)
            {
                throw new ImagingException(null, string.Format("Missing {0} files for commiting clipping operation", missingFiles.Count),
                    "ClipPages", ImagingExceptionCode.MissingInputFileForClipping, missingFiles.ToArray());
            }

			try
			{
				// With an empty input list, or every input left out, nothing is appended and no
				// output file is written.
				if(options.InputFileNames.Length > 0)
				{
					//append all combinations of pagecounts
					for (int i = 0; i < options.InputFileNames.Length; i++)
					{
                        try
                        {
                            appendImage = Image.FromFile(options.InputFileNames[i]);
                            // Each input may itself be multipage, so every frame is copied in
                            // turn.
                            for (int j = 0; j < appendImage.GetFrameCount(FrameDimension.Page); j++)
                            {
                                appendImage.SelectActiveFrame(FrameDimension.Page, j);
                                // CCITT4 only accepts 1 bit per pixel images, so any other pixel
                                // format falls back to LZW.
                                if (appendImage.PixelFormat == PixelFormat.Format1bppIndexed)
                                {
                                    ep.Param[1] = new EncoderParameter(Encoder.Compression, (long)EncoderValue.CompressionCCITT4);
                                }
                                else
                                {
                                    ep.Param[1] = new EncoderParameter(Encoder.Compression, (long)EncoderValue.CompressionLZW);
                                }

                                // The first frame written opens the multipage file and keeps that
                                // image as the target for all later SaveAdd calls, so it must not
                                // be disposed until the end.
                                if (newImage == null)
                                {
                                    ep.Param[0] = new EncoderParameter(Encoder.SaveFlag, (long)EncoderValue.MultiFrame);
                                    newImage = appendImage;
                                    newImage.Save(tempFileName, ImageTools.LookupImageCodec("image/tiff"), ep);
                                }
                                else
                                {
                                    ep.Param[0] = new EncoderParameter(Encoder.SaveFlag, (long)EncoderValue.FrameDimensionPage);
                                    newImage.SaveAdd(appendImage, ep);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (options.InvalidFileHandling == InvalidFileHandling.ThrowError)
                            {
                                throw new ImagingException(ex,
                                    string.Format("Error while opening TIFF-image '{0}'. File maybe corrupted or of foreign format.",
                                        Path.GetFileName(options.InputFileNames[i])), "ClipPages", ImagingExceptionCode.InvalidTIFF,
                                    new string[] { options.InputFileNames[i] });
                            }
                            else
                            {

                                // The file length is read here because both the size tolerance
                                // check and the notice page text use it.
                                FileInfo fi = new FileInfo(options.InputFileNames[i]);

                                options.InvalidFileNames.Add(options.InputFileNames[i]);
                                options.Result |= ImageOperationResult.InvalidFilesFound;

                                //check if placed a error page because file was too big, otherwise no error page needed
                                if (options.InvalidFileHandling == InvalidFileHandling.ReplaceWithErrorPage &&
                                    options.FileReplaceTolerance < fi.Length)
                                {
                                    options.Result |= ImageOperationResult.ErrorPagesInserted;
                                    // 2480 by 3504 pixels at 300 dpi is about 8.27 by 11.68
                                    // inches, roughly an A4 page.
                                    Bitmap bmp = new Bitmap(2480, 3504, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

                                    Graphics g = Graphics.FromImage(bmp);
                                    bmp.SetResolution(300, 300);

                                    Font captionFont = new Font("Arial", 50, FontStyle.Bold);
                                    Font textFont = new Font("Arial", 30, FontStyle.Regular);

                                    StringFormat format = new StringFormat(StringFormat.GenericTypographic);
                                    format.Alignment = StringAlignment.Center;

                                    g.Clear(Color.White);
                                    g.DrawString(options.ErrPageCaption, captionFont, Brushes.Black, new RectangleF(0, 300, bmp.Width, 50), format);

                                    // The five blank lines leave a gap between the notice text and
                                    // the location block; each line is drawn 45 pixels apart
                                    // starting at y 500.
                                    string text = options.ErrPageText + new string('\n', 5);
                                    text += options.ErrPageLocationText + "\n" + options.InputFileNames[i] + "\n\n";
                                    // Size is shown in whole kilobytes by integer division, e.g.
                                    // 1,050,000 bytes gives 1025 KB.
                                    text += options.ErrPageSizeText + "\n" + Convert.ToString(fi.Length / 1024) + " KB\n\n";

                                    string[] lineArray = text.Split(new string[] { "\n" }, StringSplitOptions.None);

                                    for (int ind = 0; ind < lineArray.Length; ind++)
                                    {
                                        // Carriage returns from Windows line endings in the
                                        // caption texts would otherwise be drawn as stray
                                        // characters.
                                        lineArray[ind] = lineArray[ind].Replace("\r", "");
                                        g.DrawString(lineArray[ind], textFont, Brushes.Black, new RectangleF(0, 500 + 45 * ind, bmp.Width, 45), format);
                                    }

                                    g.Dispose();
                                    captionFont.Dispose(); textFont.Dispose(); format.Dispose();

                                    // The notice is reduced to 1 bit per pixel so it can be stored
                                    // with CCITT4 like scanned black and white pages.
                                    Bitmap bw = ImageTools.ConvertToMonochrome(bmp);
                                    bmp.Dispose();

                                    ep.Param[1] = new EncoderParameter(Encoder.Compression, (long)EncoderValue.CompressionCCITT4);
                                    if (newImage == null)
                                    {
                                        ep.Param[0] = new EncoderParameter(Encoder.SaveFlag, (long)EncoderValue.MultiFrame);
                                        // When the notice is the first page, the monochrome bitmap
                                        // becomes the save target and is disposed with it at the
                                        // end, not here.
                                        newImage = bw;
                                        newImage.Save(tempFileName, ImageTools.LookupImageCodec("image/tiff"), ep);
                                    }
                                    else
                                    {
                                        ep.Param[0] = new EncoderParameter(Encoder.SaveFlag, (long)EncoderValue.FrameDimensionPage);
                                        newImage.SaveAdd(bw, ep);
                                        bw.Dispose();
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // The image that became the save target stays open; every other input
                            // image is released after its frames are copied.
                            if (appendImage != null && !appendImage.Equals(newImage)) 
                            { 
                                appendImage.Dispose(); 
                            }
                        }
					}
				}
				if (newImage == null) return;
				//save the final image (must be called for correct finish of the image)
				newImage.Dispose();

                // File.Move throws if the output name already exists.
                System.IO.File.Move(tempFileName, options.OutputFileName);
                LastOutputFileName = options.OutputFileName;

                // Inputs are deleted only after the merged file has been moved into place.
                if (options.DeleteFiles)
                {
                    DeleteFiles(options.InputFileNames, null);
                }
			}
			catch(Exception ex)
			{
                if (newImage != null) newImage.Dispose();
                File.Delete(tempFileName);
                throw ex;
			}
		}

        /// <summary>
        /// Clips pages of the passed array of raster images
        /// </summary>
        /// <param name="files">Array of TIFF filenames</param>
        /// <param name="outputfilename">Name of the output file</param>
        public static void ClipPages(string[] files, string outputfilename)
	    {
            ClipPages(files, outputfilename, true);
	    }

        public static void ClipPages(string[] files, string outputfilename, bool deletefiles)
        {
            ClipPages(new ClipPagesOptions(files, outputfilename, deletefiles));
        }

		/// <summary>
		/// Converts the passed rgb/gs image to a monochrome image by a brightness treshold of 50%
		/// </summary>
		/// <param name="img">Image to convert</param>
		/// <returns>Resulting image in the most compact way it will accept</returns>
		public static Bitmap ConvertToMonochrome(Bitmap img)
		{
			BitmapData srcbmd, dstbmd;
			Bitmap dstImg = null;

            //the pixels are read as 4 bytes each, so other formats are converted to 32 bit first
            if (img.PixelFormat!=PixelFormat.Format32bppPArgb)
            {
                // Any format other than 32bppPArgb is redrawn into a 32 bit ARGB copy so every
                // pixel occupies exactly 4 bytes in B, G, R, A order.
                Bitmap postconvImg = new Bitmap(img.Width, img.Height, PixelFormat.Format32bppArgb);
                Graphics g=Graphics.FromImage(postconvImg);
                g.DrawImage(img, new Rectangle(0,0, img.Width, img.Height), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel);
                g.Dispose();
                postconvImg.SetResolution(img.HorizontalResolution, img.VerticalResolution);
                img = postconvImg;
            }
            srcbmd = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.ReadOnly, img.PixelFormat);
            //create the bw page for outgoing data
            dstbmd = null;
            // A new 1bpp bitmap starts with all bits clear, which the default palette shows as
            // black, so only bright pixels need setting.
            dstImg = new Bitmap(img.Width, img.Height, PixelFormat.Format1bppIndexed);
            //set the image resultion otherwise the bitmap is generated with 96 dpi
            dstImg.SetResolution(img.HorizontalResolution,img.VerticalResolution);
            dstbmd = dstImg.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.ReadWrite, PixelFormat.Format1bppIndexed);

            for (int j = 0; j < img.Height; j++)
			{
                for (int i = 0; i < img.Width; i++)
				{
                    // Stride is used for the row offset because rows can be padded beyond Width
                    // times 4 bytes.
                    int pos = j * srcbmd.Stride + i * 4;
                    Color color = Color.FromArgb(Marshal.ReadByte(srcbmd.Scan0, pos + 3),
                                                  Marshal.ReadByte(srcbmd.Scan0, pos + 2),
                                                  Marshal.ReadByte(srcbmd.Scan0, pos + 1),
                                                  Marshal.ReadByte(srcbmd.Scan0, pos));
					// Brightness above 0.5 becomes white; exactly 0.5 and below stay black.
					if(color.GetBrightness()>0.5)					
						setIndexedPixel(i, j, dstbmd, true);						
					//else black background already defined					
				}
			}
            img.UnlockBits(srcbmd);
            dstImg.UnlockBits(dstbmd);
            if (img.PixelFormat != PixelFormat.Format32bppPArgb) img.Dispose(); // the 32 bit copy made above

            return dstImg;
        }

        /// <summary>
        /// Deletes specified files
        /// </summary>
        /// <param name="files">Array containing all files</param>
        /// <param name="skipArray">List containing all files that must be skipped (or null, if all will be deleted)</param>
        private static void DeleteFiles(string[] files, string[] skipArray)
        {
            for (int i = 0; i < files.Length; i++)
            {
                bool delete = true;

                // Names are compared case-insensitively; a null skip list deletes every file.
                for (int j = 0; skipArray != null && j < skipArray.Length; j++)
                {
                    if (string.Compare(skipArray[j], files[i], true) == 0)
                    {
                        delete = false;
                        break;
                    }
                }

                if (delete)
                {
                    // Files that cannot be deleted are silently left in place.
                    try
                    {
                        System.IO.File.SetAttributes(files[i], System.IO.FileAttributes.Normal);
                        System.IO.File.Delete(files[i]);
                    }
                    catch
                    {
                    }
                }
            }
        }

		#region helper functions		
		/// <summary>
		/// determines whether a string is numeric or not
		/// </summary>
		/// <param name="text">string to check</param>
		/// <returns>True, if the string contains only numbers, otherwise false</returns>
		private static bool IsNumeric(string text)
		{
			foreach (char c in text)
				if (!Char.IsNumber(c))
					return false;
			return true;
		}

		/// <summary>
		/// Searches for the corresponding image codec to a mime type
		/// For TIFF: image/tiff
		/// For PDF:  image/pdf
		/// For BMP:  image/bmp
		/// </summary>
		/// <param name="mime">The mime type to return the codec for</param>
		/// <returns>Returns the codec for the specified mime type</returns>
		public static ImageCodecInfo LookupImageCodec(string mime)
		{
			foreach (ImageCodecInfo i in ImageCodecInfo.GetImageEncoders())
				if (i.MimeType == mime)
					return i;
			return null;
		}
		#endregion

		/// <summary>
		/// Sets the sigle pixel of a 1bppIndexed image to a value
		/// </summary>
		/// <param name="x">x position</param>
		/// <param name="y">y position</param>
		/// <param name="bmd">bitmap locked to the bitmap data area</param>
		/// <param name="pixel">true to set a one</param>
        private static void setIndexedPixel(int x, int y, BitmapData bmd, bool pixel)
        {            
            // Eight pixels share a byte, so x divided by 8 selects the byte within the row.
            int cellOffs = y * bmd.Stride + (x >> 3);            

            // Perform a read-modify-write operation.
            byte cell = Marshal.ReadByte(bmd.Scan0, cellOffs);
            // The leftmost pixel is the high bit, e.g. x = 10 gives byte 1 and mask 0x20.
            byte mask = (byte)(0x80 >> (x & 0x7));
            if(pixel)
                cell |= mask;                        
            else
                cell &= (byte)(mask ^ 0xff);            

            Marshal.WriteByte(bmd.Scan0, cellOffs, cell);            
        }
    }
}
