/*
 * Loads every file in the _in folder, crops the same padding from each based on the first image's
 * size, and draws them side by side on an offscreen screen. The strip is saved as _out\output.png,
 * then all handles are freed.
 */
using System.Windows.Forms;
using System.IO;
using DxLibDLL;        

namespace Zensalix
{
	/// @brief 画像を横一列に連結して出力するクラス(static)
	public static class ImageCombine
	{
		public static void SetCombine(int padx1, int padx2, int pady1, int pady2)
		{
			
			string dir = Config.DIRCURRENT + "\\_in\\";
			
			string[] filena;
			filena = System.IO.Directory.GetFiles(dir);		// フォルダー内のファイルパスを取得します。
		
			int iindex = filena.Length;
			
			// An empty input folder has nothing to lay side by side: it is told, and nothing is written.
			if(iindex == 0) {
				Common.ShowConfirmWindow("画像連結", "_in フォルダーに画像がありません。", false);
				return;
			}
			
			int[] inputhandles = new int[iindex];
			
			for(int j = 0; j < iindex; j++) {
				inputhandles[j] = DX.LoadGraph(filena[j]);
			}
			
			int w, h;
			
			DX.GetGraphSize(inputhandles[0], out w, out h);
        	
			// 中心と位置調整
			w -= padx1 + padx2;
			h -= pady1 + pady2;
			
			int w2, h2;
			
			w2 = w * iindex;
			h2 = h;
			
			int drawhandle = DX.MakeScreen(w2, h2, 1);
			DX.SetDrawScreen(drawhandle);
			
			
			for(int j = 0; j < iindex; j++) {
				
				// Image j is copied from (padx1, pady1) into slot j. With 100×80 inputs and padx1
				// = padx2 = 10, each slot is 80 wide, so three images give a 240-wide strip.
				DX.DrawRectGraph(w * j, 0, padx1, pady1, w, h, inputhandles[j], 1);
			}
			
			dir = Config.DIRCURRENT + "\\_out\\";
			
			DX.SaveDrawScreenToPNG(0, 0, w2, h2, dir + "output.png");
			
			DX.DeleteGraph(drawhandle);
			
			for(int j = 0; j < iindex; j++) {
				DX.DeleteGraph(inputhandles[j]);
			}
		}
	}
}
