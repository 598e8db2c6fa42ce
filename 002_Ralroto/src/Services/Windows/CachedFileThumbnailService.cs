/*
 * Loads Windows Shell thumbnails for files as frozen WPF bitmaps on a worker thread. GetImage
 * opens a shell item for the path, and GetAvailableImage tries up to three shell requests in turn:
 * the thumbnail cache, a thumbnail extraction, and the file icon. Each stage stops early when an
 * image is large enough, and cacheOnly and fallbackToIcon decide whether the later stages run.
 * Expected COM and argument failures turn into null results. Native handles and the COM wrapper
 * are released on every path.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using static ralroto.Forms.Main.AppServices;

namespace ralroto.Services.Windows
{
	internal sealed class CachedFileThumbnailService
	{
		private const ThumbnailOptions PreviewOptions = ThumbnailOptions.BiggerSizeOk | ThumbnailOptions.ThumbnailOnly;

		/// <summary>
		/// Reads only the thumbnail cache, with no extraction and no icon fallback. A minimum
		/// dimension of 0 accepts any image that is returned.
		/// </summary>
		public Task<BitmapSource> GetThumbnailAsync(string filePath)
		{
			return Task.Run(() => GetImage(filePath, 128, true, false, 0, CancellationToken.None));
		}

		/// <summary>
		/// Allows extraction when the cache misses, but never falls back to an icon.
		/// </summary>
		public Task<BitmapSource> GetOrExtractThumbnailAsync(string filePath)
		{
			return Task.Run(() => GetImage(filePath, 128, false, false, 0, CancellationToken.None));
		}

		internal static BitmapSource GetImage(
			string filePath,
			int size,
			bool cacheOnly,
			bool fallbackToIcon,
			int minimumDimension,
			CancellationToken cancellation)
		{
			// Cancellation is checked before the shell work and between the stages. Its exception
			// is not in IsThumbnailException, so it reaches the caller.
			cancellation.ThrowIfCancellationRequested();
			if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
			{
				return null;
			}
			WindowsThumbnailProvider.IShellItem shellItem = null;
			try
			{
				// The interface identifier comes from the IShellItem interface declaration. A
				// negative HRESULT from SHCreateItemFromParsingName means failure.
				Guid shellItemId = typeof(WindowsThumbnailProvider.IShellItem).GUID;
				if (WindowsThumbnailProvider.SHCreateItemFromParsingName(
					filePath,
					IntPtr.Zero,
					ref shellItemId,
					out shellItem) < 0)
				{
					return null;
				}

				// The cast asks the COM object for the image factory interface. If the object
				// lacks it, the resulting InvalidCastException is filtered to a null result.
				return GetAvailableImage(
					(WindowsThumbnailProvider.IShellItemImageFactory)shellItem,
					size,
					cacheOnly,
					fallbackToIcon,
					minimumDimension,
					cancellation);
			}
			catch (Exception exception) when (IsThumbnailException(exception))
			{
				return null;
			}
			finally
			{
				// Runs even after a successful return, so the wrapper is released once the image
				// has been built.
				ReleaseShellItem(shellItem);
			}
		}

		/// <summary>
		/// For example, with minimumDimension 64, a cached 32x48 image has a largest side of 48.
		/// That is too small, so extraction is tried next.
		/// </summary>
		internal static BitmapSource GetAvailableImage(
			WindowsThumbnailProvider.IShellItemImageFactory factory,
			int size,
			bool cacheOnly,
			bool fallbackToIcon,
			int minimumDimension,
			CancellationToken cancellation)
		{
			BitmapSource image = GetShellImage(
				factory,
				size,
				ThumbnailOptions.BiggerSizeOk | ThumbnailOptions.ThumbnailOnly | ThumbnailOptions.InCacheOnly);
			if (IsSuitable(image, minimumDimension))
			{
				return image;
			}

			cancellation.ThrowIfCancellationRequested();
			// Only a cache hit can satisfy a cache-only request.
			if (cacheOnly)
			{
				return null;
			}

			image = GetShellImage(
				factory,
				size,
				ThumbnailOptions.BiggerSizeOk | ThumbnailOptions.ThumbnailOnly);
			if (IsSuitable(image, minimumDimension))
			{
				return image;
			}

			cancellation.ThrowIfCancellationRequested();
			if (!fallbackToIcon)
			{
				return null;
			}

			// The icon result is not checked against minimumDimension.
			return GetShellImage(factory, size, ThumbnailOptions.BiggerSizeOk | ThumbnailOptions.IconOnly);
		}

		/// <summary>
		/// Judges the larger side, so a 128x40 image passes a minimum of 128.
		/// </summary>
		private static bool IsSuitable(BitmapSource image, int minimumDimension)
		{
			return image != null && Math.Max(image.PixelWidth, image.PixelHeight) >= minimumDimension;
		}

		private static BitmapSource GetShellImage(
			WindowsThumbnailProvider.IShellItemImageFactory factory,
			int pixels,
			ThumbnailOptions options)
		{
			IntPtr bitmap = IntPtr.Zero;
			try
			{
				WindowsThumbnailProvider.NativeSize size = new WindowsThumbnailProvider.NativeSize
				{
					Width = pixels,
					Height = pixels
				};
				WindowsThumbnailProvider.HResult result = factory.GetImage(size, options, out bitmap);
				if (result != WindowsThumbnailProvider.HResult.Ok)
				{
					ReportImageFailure(result);
					return null;
				}

				// Any non-OK HRESULT, including one not listed in ReportImageFailure, gives null.
				return CreateImage(bitmap);
			}
			catch (Exception exception) when (IsThumbnailException(exception))
			{
				return null;
			}
			finally
			{
				// The GDI bitmap handle is deleted here whether conversion succeeded or threw.
				if (bitmap != IntPtr.Zero)
				{
					WindowsThumbnailProvider.DeleteObject(bitmap);
				}
			}
		}

		private static void ReportImageFailure(WindowsThumbnailProvider.HResult result)
		{
			if (result == WindowsThumbnailProvider.HResult.OutOfMemory
				|| result == WindowsThumbnailProvider.HResult.InvalidArguments
				|| result == WindowsThumbnailProvider.HResult.AccessDenied)
			{
			}
		}

		private static void ReleaseShellItem(WindowsThumbnailProvider.IShellItem shellItem)
		{
			if (shellItem == null)
			{
				return;
			}

			try
			{
				// Releases the runtime wrapper that GetImage also used through the cast, so one
				// release covers both interfaces.
				Marshal.ReleaseComObject(shellItem);
			}
			catch (Exception cleanupError)
				when (cleanupError is InvalidComObjectException || cleanupError is ArgumentException)
			{
				// The COM wrapper is already unusable; there is no caller-owned state left to recover.
			}
		}

		private static BitmapSource CreateImage(IntPtr bitmap)
		{
			if (bitmap == IntPtr.Zero)
			{
				return null;
			}

			BitmapSource image = Imaging.CreateBitmapSourceFromHBitmap(
				bitmap,
				IntPtr.Zero,
				Int32Rect.Empty,
				BitmapSizeOptions.FromEmptyOptions());
			// Freezing lets the bitmap made on the Task.Run thread be used from the UI thread.
			image.Freeze();
			return image;
		}

		/// <summary>
		/// Only these exception types count as a missing thumbnail, and any other exception
		/// propagates to the caller.
		/// </summary>
		private static bool IsThumbnailException(Exception exception)
		{
			return exception is COMException
				|| exception is InvalidComObjectException
				|| exception is InvalidCastException
				|| exception is InvalidOperationException
				|| exception is ArgumentException
				|| exception is NotSupportedException;
		}
	}
}
