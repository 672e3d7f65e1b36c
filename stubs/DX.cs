// Stand-in for the DxLib game library (DxLibDLL.DX). It draws nothing: the real library is a
// Windows-only native library that no package registry serves. Math, camera projection, hit tests
// and handle bookkeeping are computed for real; keyboard and mouse come from standard input (one
// line per frame) and each frame's drawn texts and started sounds are written to standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;

namespace DxLibDLL
{
    public static class DX
    {
        public struct VECTOR { public float x, y, z; }
        public struct COLOR_F { public float r, g, b, a; }
        public struct COLOR_U8 { public byte b, g, r, a; }
        public struct RECT { public int left, top, right, bottom; }

        public struct VERTEX3D
        {
            public VECTOR pos, norm;
            public COLOR_U8 dif, spc;
            public float u, v;
        }

        // 4x4 matrix for row vectors (v' = v * M); row 3 is the translation.
        public struct MATRIX
        {
            public float m00, m01, m02, m03;
            public float m10, m11, m12, m13;
            public float m20, m21, m22, m23;
            public float m30, m31, m32, m33;
        }

        public struct MATERIALPARAM
        {
            public COLOR_F Diffuse, Ambient, Specular, Emissive;
            public float Power;
        }

        public struct HITRESULT_LINE
        {
            public int HitFlag;
            public VECTOR Position;
        }

        public const int TRUE = 1, FALSE = 0;
        public const int DX_SCREEN_BACK = -2;
        public const int DX_TEXADDRESS_WRAP = 1, DX_TEXADDRESS_CLAMP = 3;
        public const int DX_PLAYTYPE_BACK = 1, DX_PLAYTYPE_LOOP = 3;
        public const int DX_FONTTYPE_ANTIALIASING_EDGE_4X4 = 18, DX_GRAPH_FILTER_GAUSS = 1, DX_INPUT_PAD1 = 1;
        public const int MOUSE_INPUT_LEFT = 1, MOUSE_INPUT_RIGHT = 2;
        public const float DX_PI_F = 3.14159265f, PI_F = 3.14159265f;

        // Key codes (DirectInput scan code numbering).
        public const int KEY_INPUT_ESCAPE = 0x01, KEY_INPUT_RETURN = 0x1C, KEY_INPUT_SPACE = 0x39, KEY_INPUT_LCONTROL = 0x1D;
        public const int KEY_INPUT_LSHIFT = 0x2A, KEY_INPUT_RSHIFT = 0x36;
        public const int KEY_INPUT_UP = 0xC8, KEY_INPUT_LEFT = 0xCB, KEY_INPUT_RIGHT = 0xCD, KEY_INPUT_DOWN = 0xD0;
        public const int KEY_INPUT_1 = 0x02, KEY_INPUT_2 = 0x03, KEY_INPUT_3 = 0x04, KEY_INPUT_4 = 0x05, KEY_INPUT_5 = 0x06;
        public const int KEY_INPUT_6 = 0x07, KEY_INPUT_7 = 0x08, KEY_INPUT_8 = 0x09, KEY_INPUT_9 = 0x0A, KEY_INPUT_0 = 0x0B;
        public const int KEY_INPUT_Q = 0x10, KEY_INPUT_W = 0x11, KEY_INPUT_E = 0x12, KEY_INPUT_R = 0x13, KEY_INPUT_T = 0x14;
        public const int KEY_INPUT_Y = 0x15, KEY_INPUT_U = 0x16, KEY_INPUT_I = 0x17, KEY_INPUT_O = 0x18, KEY_INPUT_P = 0x19;
        public const int KEY_INPUT_A = 0x1E, KEY_INPUT_S = 0x1F, KEY_INPUT_D = 0x20, KEY_INPUT_F = 0x21, KEY_INPUT_G = 0x22;
        public const int KEY_INPUT_H = 0x23, KEY_INPUT_J = 0x24, KEY_INPUT_K = 0x25, KEY_INPUT_L = 0x26;
        public const int KEY_INPUT_Z = 0x2C, KEY_INPUT_X = 0x2D, KEY_INPUT_C = 0x2E, KEY_INPUT_V = 0x2F, KEY_INPUT_B = 0x30;
        public const int KEY_INPUT_N = 0x31, KEY_INPUT_M = 0x32;

        private class Sound
        {
            public string File;
            public bool Playing, Loop;
            public int Volume = 255, Position;
        }

        private class Model
        {
            public int Meshes;
            public VECTOR Position;
        }

        private static readonly Random random = new Random();
        private static int nextHandle = 1;
        private static readonly Dictionary<int, int[]> graphs = new Dictionary<int, int[]>();
        private static readonly Dictionary<int, Sound> sounds = new Dictionary<int, Sound>();
        private static readonly Dictionary<int, Model> models = new Dictionary<int, Model>();
        private static readonly Dictionary<int, int> fonts = new Dictionary<int, int>();
        private static int screenW = 640, screenH = 480;
        private static VECTOR camPos = VGet(0, 0, 0), camTarget = VGet(0, 0, 1);
        private const float CamNear = 1f, CamFar = 20000f;
        private static string windowTitle, archiveExtension, archiveKey;

        // Input state (from standard input) and per-frame output state.
        private static readonly Dictionary<string, int> keyNames = typeof(DX).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => f.IsLiteral && f.Name.StartsWith("KEY_INPUT_")).ToDictionary(f => f.Name.Substring(10), f => (int)f.GetRawConstantValue());
        private static bool frameRead, inputEnded, closeFlag;
        private static string repeatLine;
        private static int repeatLeft, mouseX, mouseY, mouseButtons;
        private static readonly HashSet<int> keysHeld = new HashSet<int>();
        private static readonly List<string> frameTexts = new List<string>();
        private static readonly List<string> frameSounds = new List<string>();
        private static int frameNumber;
        private static string lastOutput = "";

        // ---- Math and geometry ----

        public static VECTOR VGet(float x, float y, float z) { return new VECTOR { x = x, y = y, z = z }; }
        public static VECTOR VAdd(VECTOR a, VECTOR b) { return VGet(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static VECTOR VSub(VECTOR a, VECTOR b) { return VGet(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static VECTOR VScale(VECTOR v, float s) { return VGet(v.x * s, v.y * s, v.z * s); }
        public static float VDot(VECTOR a, VECTOR b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
        public static float VSize(VECTOR v) { return (float)Math.Sqrt(VDot(v, v)); }

        private static VECTOR Cross(VECTOR a, VECTOR b) { return VGet(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
        public static VECTOR VNorm(VECTOR v) { return VSize(v) > 0 ? VScale(v, 1f / VSize(v)) : v; }

        public static float VRad(VECTOR a, VECTOR b)
        {
            float len = VSize(a) * VSize(b);
            return len <= 0 ? 0f : (float)Math.Acos(Math.Max(-1f, Math.Min(1f, VDot(a, b) / len)));
        }

        public static VECTOR VTransform(VECTOR v, MATRIX m)
        {
            return VGet(v.x * m.m00 + v.y * m.m10 + v.z * m.m20 + m.m30,
                        v.x * m.m01 + v.y * m.m11 + v.z * m.m21 + m.m31,
                        v.x * m.m02 + v.y * m.m12 + v.z * m.m22 + m.m32);
        }

        // Left-handed rotations for row vectors, as in Direct3D: MGetRotY(a) turns (1,0,0) into (cos a, 0, -sin a).
        public static MATRIX MGetRotX(float angle) { return MGetRotAxis(VGet(1, 0, 0), angle); }
        public static MATRIX MGetRotY(float angle) { return MGetRotAxis(VGet(0, 1, 0), angle); }
        public static MATRIX MGetRotZ(float angle) { return MGetRotAxis(VGet(0, 0, 1), angle); }

        public static MATRIX MGetRotAxis(VECTOR axis, float angle)
        {
            VECTOR n = VNorm(axis);
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle), t = 1 - c;
            return new MATRIX
            {
                m00 = c + n.x * n.x * t, m01 = n.x * n.y * t + n.z * s, m02 = n.x * n.z * t - n.y * s,
                m10 = n.x * n.y * t - n.z * s, m11 = c + n.y * n.y * t, m12 = n.y * n.z * t + n.x * s,
                m20 = n.x * n.z * t + n.y * s, m21 = n.y * n.z * t - n.x * s, m22 = c + n.z * n.z * t, m33 = 1f
            };
        }

        // Segment against triangle (Moller-Trumbore, with the segment parameter limited to 0..1).
        public static HITRESULT_LINE HitCheck_Line_Triangle(VECTOR lineStart, VECTOR lineEnd, VECTOR t1, VECTOR t2, VECTOR t3)
        {
            HITRESULT_LINE r = new HITRESULT_LINE();
            VECTOR dir = VSub(lineEnd, lineStart), e1 = VSub(t2, t1), e2 = VSub(t3, t1);
            VECTOR p = Cross(dir, e2);
            float det = VDot(e1, p);
            VECTOR s = VSub(lineStart, t1), q = Cross(s, e1);
            float u = VDot(s, p) / det, v = VDot(dir, q) / det, t = VDot(e2, q) / det;
            if (Math.Abs(det) >= 1e-12f && u >= 0 && v >= 0 && u + v <= 1 && t >= 0 && t <= 1)
            {
                r.HitFlag = 1;
                r.Position = VAdd(lineStart, VScale(dir, t));
            }
            return r;
        }

        public static float Segment_Point_MinLength(VECTOR segStart, VECTOR segEnd, VECTOR point)
        {
            VECTOR d = VSub(segEnd, segStart);
            float len2 = VDot(d, d);
            float t = len2 > 0 ? Math.Max(0f, Math.Min(1f, VDot(VSub(point, segStart), d) / len2)) : 0f;
            return VSize(VSub(point, VAdd(segStart, VScale(d, t))));
        }

        public static int GetRand(int max) { return max <= 0 ? 0 : random.Next(max + 1); }

        // ---- Camera ----

        public static int SetCameraPositionAndTarget_UpVecY(VECTOR position, VECTOR target)
        {
            camPos = position;
            camTarget = target;
            return 0;
        }

        public static VECTOR GetCameraPosition() { return camPos; }
        /// <summary>
        /// The fog range is ignored here, whereas DxLib stores it for later 3D drawing.
        /// </summary>
        public static int SetFogStartEnd(float start, float end) { return 0; }

        // Projects with a left-handed look-at (up = Y) and a 60 degree vertical field of view.
        // Returns the depth along the view direction; screen z is 0..1 between the near and far planes.
        private static float Project(VECTOR world, out VECTOR screen)
        {
            VECTOR zaxis = VNorm(VSub(camTarget, camPos));
            zaxis = VSize(zaxis) > 0 ? zaxis : VGet(0, 0, 1);
            VECTOR xaxis = VNorm(Cross(VGet(0, 1, 0), zaxis));
            xaxis = VSize(xaxis) > 0 ? xaxis : VGet(1, 0, 0);
            VECTOR yaxis = Cross(zaxis, xaxis), rel = VSub(world, camPos);
            float vx = VDot(rel, xaxis), vy = VDot(rel, yaxis), vz = VDot(rel, zaxis);
            float w = Math.Abs(vz) < 1e-6f ? 1e-6f : vz;
            float f = (float)(1.0 / Math.Tan(Math.PI / 6)), aspect = (float)screenW / screenH;
            screen = VGet((vx * f / aspect / w + 1f) * screenW / 2f, (1f - vy * f / w) * screenH / 2f,
                          CamFar / (CamFar - CamNear) * (1f - CamNear / w));
            return vz;
        }

        public static VECTOR ConvWorldPosToScreenPos(VECTOR worldPos)
        {
            VECTOR s;
            Project(worldPos, out s);
            return s;
        }

        private static bool InView(VECTOR pos)
        {
            VECTOR s;
            float vz = Project(pos, out s);
            return vz >= CamNear && vz <= CamFar && s.x >= 0 && s.x <= screenW && s.y >= 0 && s.y <= screenH;
        }

        public static int CheckCameraViewClip_Dir(VECTOR pos) { return InView(pos) ? FALSE : TRUE; }

        /// <summary>
        /// The box counts as visible only when one of its corners or its center projects inside the
        /// screen. DxLib tests the box volume against the view frustum.
        /// </summary>
        public static int CheckCameraViewClip_Box(VECTOR boxPos1, VECTOR boxPos2)
        {
            for (int i = 0; i < 8; i++)
            {
                VECTOR c = VGet((i & 1) != 0 ? boxPos2.x : boxPos1.x, (i & 2) != 0 ? boxPos2.y : boxPos1.y, (i & 4) != 0 ? boxPos2.z : boxPos1.z);
                if (InView(c))
                {
                    return FALSE;
                }
            }
            return InView(VScale(VAdd(boxPos1, boxPos2), 0.5f)) ? FALSE : TRUE;
        }

        // ---- Colors ----

        public static uint GetColor(int r, int g, int b) { return ((uint)(r & 0xFF) << 16) | ((uint)(g & 0xFF) << 8) | (uint)(b & 0xFF); }

        public static COLOR_F GetColorF(float r, float g, float b, float a) { return new COLOR_F { r = r, g = g, b = b, a = a }; }
        public static COLOR_U8 GetColorU8(int r, int g, int b, int a) { return new COLOR_U8 { r = (byte)r, g = (byte)g, b = (byte)b, a = (byte)a }; }

        // ---- Window and system ----

        public static int SetGraphMode(int sizeX, int sizeY, int colorBitDepth)
        {
            screenW = sizeX;
            screenH = sizeY;
            return 0;
        }

        public static int ChangeWindowMode(int flag) { return 0; }
        /// <summary>
        /// Returns 0 without opening any window or device, unlike DxLib, which creates them here
        /// and returns -1 on failure.
        /// </summary>
        public static int DxLib_Init() { return 0; }
        public static int DxLib_End() { return 0; }
        public static int SetWindowUserCloseEnableFlag(int flag) { return 0; }
        public static int SetMouseDispFlag(int flag) { return 0; }
        public static int SetWindowSize(int width, int height) { return 0; }
        public static int SetAlwaysRunFlag(int flag) { return 0; }

        /// <summary>
        /// Besides keeping the title, the stub prints it to standard output as "window:
        /// &lt;title&gt;", where DxLib sets the window caption.
        /// </summary>
        public static int SetWindowText(string windowText)
        {
            windowTitle = windowText;
            Console.Out.WriteLine("window: " + windowTitle);
            Console.Out.Flush();
            return 0;
        }

        public static int SetDXArchiveExtension(string extension)
        {
            archiveExtension = extension;
            return 0;
        }

        public static int SetDXArchiveKeyString(string keyString)
        {
            archiveKey = keyString;
            return 0;
        }

        public static int LogFileAdd(string str)
        {
            File.AppendAllText("Log.txt", str, new UTF8Encoding(false));
            return 0;
        }

        /// <summary>
        /// Returns -1 only once standard input has run out, where DxLib returns -1 when the window
        /// is closed or an error occurs. It also starts the frame by reading its input line.
        /// </summary>
        public static int ProcessMessage()
        {
            BeginFrame();
            System.Windows.Forms.Application.DoEvents();
            return inputEnded ? -1 : 0;
        }

        /// <summary>
        /// Sleeps at most 1 ms whatever waitTime is, while DxLib waits the full waitTime
        /// milliseconds.
        /// </summary>
        public static int WaitTimer(int waitTime)
        {
            System.Windows.Forms.Application.DoEvents();
            System.Threading.Thread.Sleep(Math.Max(0, Math.Min(waitTime, 1)));
            return 0;
        }

        /// <summary>
        /// stateResetFlag is ignored, and the flag comes from a CLOSE word on this frame's input
        /// line rather than from the window's close button.
        /// </summary>
        public static int GetWindowUserCloseFlag(int stateResetFlag)
        {
            BeginFrame();
            return closeFlag ? 1 : 0;
        }

        // ---- Input: one line of standard input per frame ----

        // Each frame reads one line naming the keys held (names after KEY_INPUT_), MOUSE=x,y, MLEFT,
        // MRIGHT or CLOSE; a line ending in *N counts for N frames. Unknown names are ignored.
        private static void BeginFrame()
        {
            if (frameRead)
            {
                return;
            }
            frameRead = true;
            keysHeld.Clear();
            mouseButtons = 0;
            closeFlag = false;
            string line;
            if (repeatLeft > 0)
            {
                repeatLeft--;
                line = repeatLine;
            }
            else
            {
                // Console.In is read each time, so a new reader set with Console.SetIn starts anew.
                line = Console.In.ReadLine();
                inputEnded = line == null;
                // Nothing was read, so the next query tries again (a new Console.In may have lines).
                frameRead = !inputEnded;
                line = (line ?? "").Trim();
                int star = line.LastIndexOf('*'), count;
                if (star >= 0 && int.TryParse(line.Substring(star + 1), out count))
                {
                    repeatLine = line = line.Substring(0, star);
                    repeatLeft = Math.Max(count, 1) - 1;
                }
            }
            foreach (string word in line.ToUpperInvariant().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int code, x, y;
                string[] xy = word.StartsWith("MOUSE=") ? word.Substring(6).Split(',') : new string[0];
                if (xy.Length == 2 && int.TryParse(xy[0], out x) && int.TryParse(xy[1], out y))
                {
                    mouseX = x;
                    mouseY = y;
                }
                mouseButtons |= word == "MLEFT" ? MOUSE_INPUT_LEFT : word == "MRIGHT" ? MOUSE_INPUT_RIGHT : 0;
                closeFlag |= word == "CLOSE";
                if (keyNames.TryGetValue(word, out code))
                {
                    keysHeld.Add(code);
                }
            }
        }

        public static int CheckHitKey(int keyCode)
        {
            BeginFrame();
            return keysHeld.Contains(keyCode) ? 1 : 0;
        }

        public static int GetMouseInput()
        {
            BeginFrame();
            return mouseButtons;
        }

        public static int GetMousePoint(out int x, out int y)
        {
            BeginFrame();
            x = mouseX;
            y = mouseY;
            return 0;
        }

        /// <summary>
        /// Does nothing, while DxLib vibrates the pad at the given power for time milliseconds.
        /// </summary>
        public static int StartJoypadVibration(int inputType, int power, int time) { return 0; }
        /// <summary>
        /// Returns at once, unlike DxLib, which blocks until a key is pressed.
        /// </summary>
        public static int WaitKey() { return 0; }

        // ---- Screen, frames and output ----

        public static int SetDrawScreen(int drawScreen) { return 0; }
        public static int ClearDrawScreen() { return 0; }

        // Ends a frame: prints "<frame>: text | text | ♪sound.wav" (texts, then started sounds, each in
        // call order) unless that equals the last printed line apart from the frame number.
        public static int ScreenFlip()
        {
            frameNumber++;
            frameTexts.AddRange(frameSounds);
            string items = string.Join(" | ", frameTexts);
            if (items != lastOutput)
            {
                Console.Out.WriteLine(frameNumber + ": " + items);
                Console.Out.Flush();
                lastOutput = items;
            }
            frameTexts.Clear();
            frameSounds.Clear();
            foreach (Sound s in sounds.Values)
            {
                s.Playing &= s.Loop;
            }
            frameRead = false;
            return 0;
        }

        private static int RecordText(string str)
        {
            frameTexts.Add((str ?? "").Replace("\r", "").Replace("\n", "\\n"));
            return 0;
        }

        // ---- Handles: one counter for graphs, sounds, models and fonts ----

        private static int AddHandle<T>(Dictionary<int, T> handles, T item)
        {
            handles[nextHandle] = item;
            return nextHandle++;
        }

        private static T Find<T>(Dictionary<int, T> handles, int handle) where T : class
        {
            T item;
            handles.TryGetValue(handle, out item);
            return item;
        }

        private static int With<T>(Dictionary<int, T> handles, int handle, Action<T> action) where T : class
        {
            T item = Find(handles, handle);
            if (item != null)
            {
                action(item);
            }
            return item != null ? 0 : -1;
        }

        /// <summary>
        /// Only the size is recorded and no drawable image is made, so anything drawn to this
        /// screen leaves it unchanged.
        /// </summary>
        public static int MakeScreen(int sizeX, int sizeY, int useAlphaChannel = FALSE) { return AddHandle(graphs, new[] { sizeX, sizeY }); }

        // Reads the pixel size from a PNG header; other formats are 0x0.
        public static int LoadGraph(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return -1;
            }
            byte[] b = File.ReadAllBytes(fileName);
            int w = 0, h = 0;
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                w = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
                h = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
            }
            return AddHandle(graphs, new[] { w, h });
        }

        public static int DeleteGraph(int grHandle) { return graphs.Remove(grHandle) ? 0 : -1; }

        public static int GetGraphSize(int grHandle, out int sizeX, out int sizeY)
        {
            int[] size = grHandle == DX_SCREEN_BACK ? new[] { screenW, screenH } : Find(graphs, grHandle);
            sizeX = size != null ? size[0] : 0;
            sizeY = size != null ? size[1] : 0;
            return size != null ? 0 : -1;
        }

        public static int GetGraphSizeF(int grHandle, out float sizeX, out float sizeY)
        {
            int w, h, r = GetGraphSize(grHandle, out w, out h);
            sizeX = w;
            sizeY = h;
            return r;
        }

        /// <summary>
        /// Both this function and GraphFilter do nothing, because a graph here keeps no pixels to
        /// copy or filter.
        /// </summary>
        public static int GetDrawScreenGraph(int x1, int y1, int x2, int y2, int grHandle) { return 0; }
        public static int GraphFilter(int grHandle, int filterType, int param1, int param2) { return 0; }

        // Both screenshot functions write a black PNG of the requested size (the JPEG variant writes
        // PNG data too: nothing here decodes the picture).
        public static int SaveDrawScreenToPNG(int x1, int y1, int x2, int y2, string fileName) { return WriteBlankPng(x2 - x1, y2 - y1, fileName); }
        public static int SaveDrawScreenToJPEG(int x1, int y1, int x2, int y2, string fileName) { return WriteBlankPng(x2 - x1, y2 - y1, fileName); }

        private static int WriteBlankPng(int w, int h, string fileName)
        {
            if (w <= 0 || h <= 0)
            {
                return -1;
            }
            MemoryStream raw = new MemoryStream();
            using (DeflateStream z = new DeflateStream(raw, CompressionMode.Compress, true))
            {
                byte[] row = new byte[1 + w * 3];  // filter byte 0, then black RGB pixels
                for (int y = 0; y < h; y++)
                {
                    z.Write(row, 0, row.Length);
                }
            }
            // zlib stream: header, deflate data, Adler-32 of the rows (all zero bytes: A stays 1, B = byte count).
            MemoryStream idat = new MemoryStream();
            idat.WriteByte(0x78);
            idat.WriteByte(0x01);
            raw.WriteTo(idat);
            WriteBE(idat, (uint)((long)h * (1 + w * 3) % 65521) << 16 | 1);
            MemoryStream ihdr = new MemoryStream();
            WriteBE(ihdr, (uint)w);
            WriteBE(ihdr, (uint)h);
            ihdr.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5);
            using (FileStream f = File.Create(fileName))
            {
                f.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                WriteChunk(f, "IHDR", ihdr.ToArray());
                WriteChunk(f, "IDAT", idat.ToArray());
                WriteChunk(f, "IEND", new byte[0]);
            }
            return 0;
        }

        private static void WriteBE(Stream s, uint v) { s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }, 0, 4); }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] head = Encoding.ASCII.GetBytes(type);
            WriteBE(s, (uint)data.Length);
            s.Write(head, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte x in head.Concat(data))
            {
                crc ^= x;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            WriteBE(s, crc ^ 0xFFFFFFFF);
        }

        // ---- 2D drawing (draws nothing) ----

        public static int SetDrawBright(int red, int green, int blue) { return 0; }
        public static int SetBackgroundColor(int red, int green, int blue) { return 0; }
        public static int SetTextureAddressModeUV(int modeU, int modeV) { return 0; }
        public static int SetMaterialParam(MATERIALPARAM material) { return 0; }
        public static int DrawGraph(int x, int y, int grHandle, int transFlag) { return 0; }
        public static int DrawGraphF(float x, float y, int grHandle, int transFlag) { return 0; }
        public static int DrawRectGraph(int destX, int destY, int srcX, int srcY, int width, int height, int grHandle, int transFlag) { return 0; }
        public static int DrawModiGraph(int x1, int y1, int x2, int y2, int x3, int y3, int x4, int y4, int grHandle, int transFlag) { return 0; }
        public static int DrawRotaGraph2(int x, int y, int cx, int cy, double extRate, double angle, int grHandle, int transFlag) { return 0; }
        public static int DrawRotaGraph2F(float x, float y, float cx, float cy, double extRate, double angle, int grHandle, int transFlag) { return 0; }
        public static int DrawRectRotaGraph2(int x, int y, int srcX, int srcY, int width, int height, int cx, int cy, double extRate, double angle, int grHandle, int transFlag, int turnFlag = FALSE) { return 0; }
        public static int DrawRectRotaGraph2F(float x, float y, int srcX, int srcY, int width, int height, float cx, float cy, double extRate, double angle, int grHandle, int transFlag) { return 0; }
        public static int DrawCircleGauge(int centerX, int centerY, double percent, int grHandle) { return 0; }
        public static int DrawBox(int x1, int y1, int x2, int y2, uint color, int fillFlag) { return 0; }
        public static int DrawBoxAA(float x1, float y1, float x2, float y2, uint color, int fillFlag, float lineThickness = 1.0f) { return 0; }
        public static int DrawFillBox(int x1, int y1, int x2, int y2, uint color) { return 0; }
        public static int DrawLine(int x1, int y1, int x2, int y2, uint color) { return 0; }
        public static int DrawLineAA(float x1, float y1, float x2, float y2, uint color, float thickness = 1.0f) { return 0; }
        public static int DrawCircleAA(float x, float y, float r, int posNum, uint color) { return 0; }
        public static int DrawTriangle(int x1, int y1, int x2, int y2, int x3, int y3, uint color, int fillFlag) { return 0; }
        public static int DrawTriangleAA(float x1, float y1, float x2, float y2, float x3, float y3, uint color, int fillFlag) { return 0; }

        // ---- Text ----

        public static int DrawString(int x, int y, string str, uint color) { return RecordText(str); }
        public static int DrawStringF(float x, float y, string str, uint color) { return RecordText(str); }
        /// <summary>
        /// Records the text for this frame's output line instead of drawing it; position, colors
        /// and fontHandle are ignored.
        /// </summary>
        public static int DrawStringToHandle(int x, int y, string str, uint color, int fontHandle, uint edgeColor) { return RecordText(str); }
        public static int DrawStringFToHandle(float x, float y, string str, uint color, int fontHandle, uint edgeColor = 0) { return RecordText(str); }

        /// <summary>
        /// Only the size is kept; fontName, thick and fontType are ignored, whereas DxLib builds an
        /// actual font from them.
        /// </summary>
        public static int CreateFontToHandle(string fontName, int size, int thick, int fontType) { return AddHandle(fonts, size); }
        public static int DeleteFontToHandle(int fontHandle) { return fonts.Remove(fontHandle) ? 0 : -1; }

        // A full-width character is one font size wide, any other half; lines are '\n'-separated and
        // the width is that of the widest line.
        public static int GetDrawStringSizeToHandle(out int sizeX, out int sizeY, out int lineCount, string str, int strLen, int fontHandle)
        {
            sizeX = sizeY = lineCount = 0;
            int size;
            if (!fonts.TryGetValue(fontHandle, out size))
            {
                return -1;
            }
            string text = str ?? "";
            string[] lines = text.Substring(0, Math.Max(0, Math.Min(strLen, text.Length))).Replace("\r", "").Split('\n');
            float widest = lines.Max(l => l.Sum(c => (c >= 0x2E80 || (c >= 0xFF00 && c <= 0xFFEF)) ? 1f : 0.5f));
            lineCount = lines.Length;
            sizeX = (int)Math.Ceiling(size * widest);
            sizeY = size * lineCount;
            return 0;
        }

        // ---- 3D drawing (draws nothing) ----

        public static int DrawPolygon3D(VERTEX3D[] vertex, int polygonNum, int grHandle, int transFlag) { return 0; }
        public static int DrawLine3D(VECTOR pos1, VECTOR pos2, uint color) { return 0; }
        public static int DrawSphere3D(VECTOR centerPos, float r, int divNum, uint difColor, uint spcColor, int fillFlag) { return 0; }
        public static int DrawBillboard3D(VECTOR pos, float cx, float cy, float size, float angle, int grHandle, int transFlag) { return 0; }
        public static int DrawRotaGraph3D(float x, float y, float z, double extRate, double angle, int grHandle, int transFlag, int reverseXFlag, int reverseYFlag) { return 0; }
        public static int DrawRota2Graph3D(float x, float y, float z, float cx, float cy, double extRateX, double extRateY, double angle, int grHandle, int transFlag, int reverseXFlag) { return 0; }

        // ---- Sound ----

        public static int LoadSoundMem(string fileName) { return File.Exists(fileName) ? AddHandle(sounds, new Sound { File = fileName }) : -1; }
        public static int DeleteSoundMem(int soundHandle) { return sounds.Remove(soundHandle) ? 0 : -1; }
        public static int StopSoundMem(int soundHandle) { return With(sounds, soundHandle, s => s.Playing = false); }
        public static int CheckSoundMem(int soundHandle) { return sounds.ContainsKey(soundHandle) ? (sounds[soundHandle].Playing ? 1 : 0) : -1; }
        public static int ChangeVolumeSoundMem(int volumePal, int soundHandle) { return With(sounds, soundHandle, s => s.Volume = volumePal); }
        public static int SetCurrentPositionSoundMem(int samplePosition, int soundHandle) { return With(sounds, soundHandle, s => s.Position = samplePosition); }
        public static int GetCurrentPositionSoundMem(int soundHandle) { return Find(sounds, soundHandle)?.Position ?? -1; }

        // A looping sound plays until StopSoundMem; any other play type stops at the next ScreenFlip.
        public static int PlaySoundMem(int soundHandle, int playType)
        {
            return With(sounds, soundHandle, s =>
            {
                s.Playing = true;
                s.Loop = playType == DX_PLAYTYPE_LOOP;
                frameSounds.Add("\u266A" + Path.GetFileName(s.File));
            });
        }

        // ---- Models: the placeholder model file names one mesh per non-empty line ----

        public static int MV1LoadModel(string fileName)
        {
            return File.Exists(fileName) ? AddHandle(models, new Model { Meshes = File.ReadAllLines(fileName).Count(l => l.Trim().Length > 0) }) : -1;
        }

        public static int MV1DuplicateModel(int srcMHandle)
        {
            Model m = Find(models, srcMHandle);
            return m != null ? AddHandle(models, new Model { Meshes = m.Meshes, Position = m.Position }) : -1;
        }

        public static int MV1DeleteModel(int mHandle) { return models.Remove(mHandle) ? 0 : -1; }
        public static int MV1SetPosition(int mHandle, VECTOR position) { return With(models, mHandle, m => m.Position = position); }
        public static VECTOR MV1GetPosition(int mHandle) { return Find(models, mHandle)?.Position ?? VGet(0, 0, 0); }
        public static int MV1GetMeshNum(int mHandle) { return Find(models, mHandle)?.Meshes ?? -1; }
        /// <summary>
        /// Gives the mesh count as the material count, whereas DxLib counts the model's own
        /// materials.
        /// </summary>
        public static int MV1GetMaterialNum(int mHandle) { return Find(models, mHandle)?.Meshes ?? -1; }
        public static int MV1DrawModel(int mHandle) { return 0; }
        public static int MV1SetScale(int mHandle, VECTOR scale) { return 0; }
        public static int MV1SetRotationXYZ(int mHandle, VECTOR rotate) { return 0; }
        public static int MV1SetOpacityRate(int mHandle, float rate) { return 0; }
        public static int MV1SetMeshVisible(int mHandle, int meshIndex, int visibleFlag) { return 0; }
        public static int MV1SetMaterialDifColor(int mHandle, int materialIndex, COLOR_F color) { return 0; }
        public static int MV1SetMaterialSpcColor(int mHandle, int materialIndex, COLOR_F color) { return 0; }
        public static int MV1SetMaterialEmiColor(int mHandle, int materialIndex, COLOR_F color) { return 0; }
        public static int MV1SetMaterialAmbColor(int mHandle, int materialIndex, COLOR_F color) { return 0; }
        public static int MV1SetUseZBuffer(int mHandle, int flag) { return 0; }
        public static int MV1SetTextureGraphHandle(int mHandle, int texIndex, int grHandle, int semiTransFlag) { return 0; }
        /// <summary>
        /// Always returns 0 and attaches nothing, whereas DxLib returns the new attach index or -1.
        /// </summary>
        public static int MV1AttachAnim(int mHandle, int animIndex, int animSrcMHandle, int nameCheck) { return 0; }
        public static int MV1DetachAnim(int mHandle, int attachIndex) { return 0; }
        /// <summary>
        /// Always returns 0, whereas DxLib gives the attached animation's total length.
        /// </summary>
        public static float MV1GetAttachAnimTotalTime(int mHandle, int attachIndex) { return 0f; }
        public static int MV1SetAttachAnimTime(int mHandle, int attachIndex, float time) { return 0; }
    }
}
