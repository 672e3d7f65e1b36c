using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Zensalix.Tests
{
    /// <summary>
    /// Play on the shipped tutorial as a player reaches it: title, チュートリアル, Yes, the opening
    /// talk skipped with S. The player then stands at x 0 on the ground (top y 0).
    /// </summary>
    public class PlayTests
    {
        private const string HelpGame = "←→:移動";

        private static GameRun Enter(params string[] system)
        {
            GameRun run = new GameRun(system);
            run.Answer(DialogResult.Yes);
            run.Play("*50", "Z", "*80", "S", "*60");
            return run;
        }

        private static GameObject3D Player(GameRun run) { return run.Get<GameObject3D>("player"); }
        private static Status State(GameRun run) { return run.Get<Status>("status"); }
        private static List<GameObject3D> Enemies(GameRun run) { return run.Get<List<GameObject3D>>("enemies"); }
        private static bool Prop(GameRun run, string name) { return (bool)typeof(Action).GetProperty(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(run.Main.action); }
        /// <summary>Volume of a playing sound in the stand-in, -1 when it is not playing.</summary>
        private static int Volume(int handle)
        {
            object sound = ((System.Collections.IDictionary)typeof(DxLibDLL.DX).GetField("sounds", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[handle];
            return (bool)sound.GetType().GetField("Playing").GetValue(sound) ? (int)sound.GetType().GetField("Volume").GetValue(sound) : -1;
        }
        private static T Talk<T>(string field) { return (T)typeof(Message).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        private static string Last(GameRun run) { return run.Lines.Last(l => l != ""); }
        private static int Count(GameRun run, string text) { return run.Lines.Count(l => l.Contains(text)); }

        [Fact]
        public void EnterTheTutorialShowsNameConditionAndGauges()
        {
            using (GameRun run = Enter())
            {
                Assert.Contains("チュートリアルを始めますか？ Yes No", run.Asked);
                Assert.True(run.Printed("100% | チュートリアル 訓練場 | ▲クリア条件： | 敵を全て倒せ | 時間停止"));
                Assert.True(run.Printed(HelpGame));
                Assert.Equal("tutorial1.txt", DataSet.mapfilename);
                Assert.True(Config.IsTurorial && Config.IsForceTStop);
                // Life and seeds are gauge images; the tutorial gives 2 seeds.
                Assert.Equal(new[] { 8, 1000, 2 }, new[] { State(run).Life, State(run).Magic, State(run).Seed });
                Assert.Equal(new[] { "shooter", "walker" }, Enemies(run).Select(e => e.name));
            }
        }

        [Fact]
        public void WalkRunJumpThreeTimesLandAndFallBackForOneDamage()
        {
            using (GameRun run = Enter())
            {
                GameObject3D player = Player(run);
                Assert.Equal(new[] { 0f, 0f }, new[] { player.X, player.Y });
                // Walk 5 a frame; released and pressed again within 8 frames: run 10 a frame.
                run.More("LEFT*4");
                Assert.Equal(-20f, player.X);
                run.More("", "LEFT*4");
                Assert.Equal(-60f, player.X);
                // Three jumps before landing (not straight from a run); the fourth X does nothing.
                run.More("*10", "X", "*12", "X", "*12", "X", "*12", "X");
                Assert.Equal(1, Count(run, "♪se_jump1.wav"));
                Assert.Equal(2, Count(run, "♪se_jump2.wav"));
                Assert.Equal(3, run.Get<int>("jumpcount"));
                run.More("*100");
                Assert.True(player.isstand);
                Assert.Equal(new[] { -60f, 0f }, new[] { player.X, player.Y });
                Assert.Equal(0, run.Get<int>("jumpcount"));
                // Off the left edge (x -400) and below y -500: back on the last place stood, 1 damage.
                run.More("LEFT", "", "LEFT*34", "*40");
                Assert.Equal(new[] { -395f, 0f }, new[] { player.X, player.Y });
                Assert.True(player.isstand);
                Assert.Equal(7, State(run).Life);
                Assert.True(run.Printed("♪se_damage.wav"));
            }
        }

        [Fact]
        public void BlockJumpLandsOnTheBlockAndASideStopsTheWalk()
        {
            using (GameRun run = Enter())
            {
                GameObject3D player = Player(run);
                // DOWN with the blockj block (x 600..900, top 240) in front: over onto its top.
                Assert.Equal("jump1", run.Get<GameObject3D>("blockjumptarget").name);
                run.More("DOWN", "*55");
                Assert.True(player.isstand);
                Assert.Equal("jump1", player.overobject.name);
                Assert.Equal(240f, player.Y);
                Assert.InRange(player.X, 600f, 900f);
                // Off its end and along the ground into the side of ground2 (x 1600, top 100).
                run.More("RIGHT", "", "RIGHT*90");
                Assert.InRange(player.X, 1500f, 1600f);
                Assert.Equal(0f, player.Y);
                run.More("X RIGHT", "RIGHT*10", "*45");
                Assert.True(player.isstand);
                Assert.Equal("ground2", player.overobject.name);
                Assert.Equal(100f, player.Y);
            }
        }

        [Fact]
        public void ShootTheLockedOnTargetRapidFireForMagicAndRemoveTheEnemy()
        {
            using (GameRun run = Enter())
            {
                run.More("RIGHT", "", "RIGHT*41");
                GameObject3D shooter = Enemies(run)[0];
                Assert.Same(shooter, run.Get<GameObject3D>("enemytarget"));
                // Z: one shot homing on the marked target, the enemy or an enemy bullet nearer the line.
                run.More("Z");
                List<GameObject> shots = run.Get<List<GameObject>>("bulletplayers");
                GameObject marked = run.Get<float>("enemytargetlength") <= run.Get<float>("bullettargetlength") ? run.Get<GameObject3D>("enemytarget") : run.Get<GameObject>("bullettarget");
                Assert.Single(shots);
                Assert.Same(marked, shots[0].objtarget);
                // C: a shot every 4 frames for 36 frames, 5 magic each.
                run.More("*30", "C", "*36");
                Assert.InRange(State(run).Magic, 900, 960);
                Assert.True(run.Printed(" 99% | 時間停止 | ♪se_gun.wav"));
                run.More("C", "*60");
                Assert.Equal(0, shooter.life);
                Assert.True(run.Printed("♪se_enemyout.wav"));
                Assert.DoesNotContain(shooter, Enemies(run));
            }
        }

        [Fact]
        public void ZWithAnImageBulletMarkedShootsItDown()
        {
            using (GameRun run = Enter())
            {
                // Up on ground2, facing the walker, whose pattern fires image bullets (bullet6|-9|...).
                run.More("RIGHT", "", "RIGHT*150", "X RIGHT", "RIGHT*15", "*40");
                List<GameObject> bullets = run.Get<List<GameObject>>("bulletenemies");
                int i = 0;
                while (!(run.Get<GameObject>("bullettarget") is Graph && run.Get<float>("bullettargetlength") < run.Get<float>("enemytargetlength")) && i++ < 100) run.More("");
                Graph target = (Graph)run.Get<GameObject>("bullettarget");
                run.More("Z", "");
                Assert.Same(target, run.Get<List<GameObject>>("bulletplayers").Single().objtarget);
                while (bullets.Contains(target) && i++ < 130) run.More("");
                Assert.DoesNotContain(target, bullets);
                Assert.Empty(run.Get<List<int>>("idbullettargetlist"));
                Assert.Contains("♪se_gunhit.wav", Last(run));
            }
        }

        [Fact]
        public void WithCattackZIsTheSwordCombo()
        {
            using (GameRun run = Enter("cattack=true"))
            {
                run.More("RIGHT", "", "RIGHT*99");
                GameObject3D shooter = Enemies(run)[0];
                run.More("Z");
                Assert.True(run.Get<List<GameObject>>("affectplayers").Single().issword);
                // Held Z: the second swing dashes at the enemy, the third jumps and spins.
                run.More("Z*63", "*20");
                Assert.Equal(2, Count(run, "♪se_cattack.wav"));
                Assert.Equal(1, Count(run, "♪se_jump2.wav"));
                Assert.Empty(run.Get<List<GameObject>>("bulletplayers"));
                Assert.True(run.Printed("♪se_enemyout.wav"));
                Assert.DoesNotContain(shooter, Enemies(run));
            }
        }

        [Fact]
        public void TimeStopFreezesEnemiesEventsAndBulletsAndDrainsMagic()
        {
            using (GameRun run = Enter())
            {
                run.More("*60", "LSHIFT");
                Assert.True(Config.IsTimeStop);
                GameObject3D walker = Enemies(run)[1];
                List<GameObject> bullets = run.Get<List<GameObject>>("bulletenemies");
                run.More("*10");
                Assert.NotEmpty(bullets);
                float[] before = new[] { walker.X }.Concat(bullets.Select(b => b.X)).ToArray();
                int magic = State(run).Magic;
                // Walking onto the seed event (x 350) while time stands still.
                run.More("RIGHT", "", "RIGHT*35");
                Assert.Equal(before, new[] { walker.X }.Concat(bullets.Select(b => b.X)).ToArray());
                Assert.Equal(magic - 37, State(run).Magic);
                Assert.Equal(2, State(run).Seed);
                run.More("LSHIFT", "");
                Assert.False(Config.IsTimeStop);
                Assert.Equal(3, State(run).Seed);
                Assert.True(run.Printed("♪se_tstop_off.wav") && run.Printed("♪se_tstop_on.wav"));
                // Magic run down to 0 ends the time stop, and a seed fills the magic again.
                run.More("*16", "LSHIFT");
                State(run).Magic = 3;
                run.More("*3");
                Assert.False(Config.IsTimeStop);
                Assert.Equal(new[] { 1000, 2 }, new[] { State(run).Magic, State(run).Seed });
            }
        }

        [Fact]
        public void AnEnemyPatternFiresAtThePlayerAndAHitCostsLifeAndBlinks()
        {
            using (GameRun run = Enter())
            {
                // Under the blockj block (x 705), in the shooter's line (pattern: wait 90, bullet at the player).
                run.More("RIGHT", "", "RIGHT*70", "*10");
                List<GameObject> bullets = run.Get<List<GameObject>>("bulletenemies");
                Assert.Contains(bullets, b => b is Model);
                Assert.Contains(bullets, b => b is Graph);
                Timer nodamage = run.Get<Timer>("nodamagetimer");
                int i = 0;
                while (State(run).Life == 8 && i++ < 150) run.More("");
                Assert.Equal(7, State(run).Life);
                Assert.Contains("♪se_damage.wav", Last(run));
                // Invincible for 100 frames, drawn at alternate alphas every 4 frames.
                bool[] flash = new bool[8];
                for (int f = 0; f < 8; f++) { run.More(""); flash[f] = Prop(run, "isnodamageflash"); }
                Assert.True(Prop(run, "isnodamage"));
                Assert.Contains(true, flash);
                Assert.Contains(false, flash);
                Assert.InRange(nodamage.timer, 9, 11);
            }
        }

        [Fact]
        public void LifeAtZeroIsPaidFromMagicThenASeedThenTheGameIsOver()
        {
            using (GameRun run = Enter())
            {
                Status status = State(run);
                // Half the missing life share from magic: 0 of 8 life costs half the magic.
                status.Life = 0;
                run.More("");
                Assert.Equal(new[] { 8, 500, 2 }, new[] { status.Life, status.Magic, status.Seed });
                Assert.Contains("♪se_recover.wav", Last(run));
                // Too little magic: a seed pays, magic becomes 1 - (0.5 - 0.1).
                status.Life = 0;
                status.Magic = 100;
                run.More("");
                Assert.Equal(new[] { 8, 600, 1 }, new[] { status.Life, status.Magic, status.Seed });
                // No magic and no seed: game over.
                status.Life = 0;
                status.Magic = 0;
                status.Seed = 0;
                run.More("", "");
                Assert.True(run.Printed("GAME OVER"));
            }
        }

        [Fact]
        public void TouchEventsGiveASeedAndHealAndNoEnemiesLeftMeetsTheClearCondition()
        {
            using (GameRun run = Enter())
            {
                List<GameObject3D> events = run.Get<List<GameObject3D>>("events");
                State(run).Life = 4;
                // Seed event at x 300..400 (m|1|DEL|0), heal event at x 750..850 (h|3|DEL|0).
                run.More("RIGHT", "", "RIGHT*40");
                Assert.Equal(3, State(run).Seed);
                Assert.True(events[0].ishide);
                run.More("RIGHT*40");
                Assert.Equal(7, State(run).Life);
                Assert.True(events[1].ishide);
                Assert.Equal(2, Count(run, "♪se_item.wav"));
                // Rapid fire until both enemies are gone: the auto event e|0|clear|1|DEL|0 fires once.
                for (int i = 0; i < 12 && Enemies(run).Count > 0; i++) run.More("C", "*40");
                Assert.Empty(Enemies(run));
                run.More("");
                Assert.True(run.Get<List<GameObject3D>>("autoevents")[0].ishide);
                // The condition is drawn again, now cleared (grey).
                Assert.Equal(2, Count(run, "敵を全て倒せ"));
            }
        }

        [Fact]
        public void UpAtTheDoorFadesOutAndLoadsTheSecondMapAtSetplayer()
        {
            using (GameRun run = Enter())
            {
                run.More("RIGHT", "", "RIGHT*150", "X RIGHT", "RIGHT*100");
                Assert.Equal("tutorial1.txt", DataSet.mapfilename);
                run.More("UP");
                Assert.Equal("tutorial2.txt", DataSet.mapfilename);
                Assert.False(Config.fadeouttimer.IsZero);
                run.More("*60");
                Assert.True(run.Printed("チュートリアル 出口 | ▲クリア条件： | 扉から外へ出よ"));
                Assert.Empty(Enemies(run));
                // setplayer 200/100/0/1 comes before the player row (400 100 0 0): x 200 on the ground from -400.
                Assert.Equal(-200f, Player(run).X);
                Assert.True(run.Printed("♪bgm_stage.wav"));
            }
        }

        [Fact]
        public void TheMusicRowStartsAfterTheOldTrackFadesAndQueuedEffectsPlay()
        {
            // The tutorial entry set to the second map, which has a music row and no opening talk.
            using (GameRun run = new GameRun("tutorial=tutorial2.txt"))
            {
                run.Answer(DialogResult.Yes);
                run.Play("*50", "Z");
                Assert.Contains("♪se_decide.wav", Last(run));
                int title = DataSet.musichandle;
                while (DataSet.musichandle == title) run.More("");
                // 32 frames of fade, 7 down a frame, then the new track.
                run.More("*16");
                int volume = Volume(title);
                Assert.InRange(volume, 100, 160);
                run.More("");
                Assert.Equal(volume - 7, Volume(title));
                run.More("*20");
                Assert.True(run.Printed("♪bgm_stage.wav"));
                Assert.Equal(new[] { 255, -1 }, new[] { Volume(DataSet.musichandle), Volume(title) });
                run.More("*20", "X");
                Assert.Contains("♪se_jump1.wav", Last(run));
            }
        }

        [Fact]
        public void AConversationTypesZCompletesAndAdvancesSSkipsTheRestRunningItsCodes()
        {
            using (GameRun run = new GameRun())
            {
                run.Answer(DialogResult.Yes);
                run.Play("*50", "Z", "*25");
                // One character a frame (the map's mapfullname put in).
                int first = run.Lines.FindIndex(l => l.EndsWith("ほむら | こ"));
                Assert.EndsWith("ほむら | ここ", run.Lines[first + 1]);
                Assert.EndsWith("ほむら | ここは", run.Lines[first + 2]);
                // Row 1: l1 b3 u rain1 music6.
                Assert.True(Config.IsRain);
                Assert.Equal(DataSet.GetSound(6), DataSet.musichandle);
                Assert.Equal(DataSet.GetGraph(3)[0], Talk<int>("ghmessageback"));
                Assert.NotEqual(-1, Talk<int[]>("ghmessagecharaleft")[0]);
                Assert.Equal(40, Talk<DxLibDLL.DX.RECT>("messagewindowrect").top);
                // Keys count once the talk's 50-frame wait is over: Z on a full row goes to the next.
                run.More("*45", "Z", "*5");
                Assert.EndsWith("まどか | ほむらちゃん", Last(run));
                Assert.True(run.Printed("ここは……チュートリアル 訓練場。訓練用の結界ね。 | ▼"));
                // Row 2: r2 lb1 mid.
                Assert.NotEqual(-1, Talk<int[]>("ghmessagechararight")[0]);
                Assert.True(Talk<bool>("isblackcharaleft"));
                Assert.Equal(180, Talk<DxLibDLL.DX.RECT>("messagewindowrect").top);
                // Z while typing: the rest of the row at once.
                run.More("Z");
                Assert.Contains("まどか | ほむらちゃん、まずは | 右 | へ進んでみて！", Last(run));
                // S: the rest skipped, every row's codes run; the last row's unknown sego goes to Action (se_go).
                run.More("*6", "S");
                Assert.Contains("♪se_cursor.wav | ♪se_go.wav", Last(run));
                Assert.True(Message.ismessagefinished);
                Assert.False(Config.IsRain);
                Assert.Equal(DataSet.GetSound(2), DataSet.musichandle);
                Assert.False(run.Printed("わかったわ。"));
            }
        }

        [Fact]
        public void WithSoundOffTheMusicPlaysSilentAndWithSoundEOffNoEffectPlays()
        {
            using (GameRun run = new GameRun("sound=false", "sounde=false"))
            {
                run.Answer(DialogResult.Yes);
                run.Play("*50", "Z", "");
                Assert.True(run.Printed("♪bgm_title.wav"));
                Assert.Equal(0, Volume(DataSet.musichandle));
                Assert.False(run.Printed("♪se_"));
            }
        }

        [Fact]
        public void ATiledDecoLinkedToABlockRepeatsItsTextureAlongTheBlocksEdge()
        {
            using (GameRun run = new GameRun())
            {
                // A 100x50 deco, tiled across, linked to the back of ground1 (2000 wide).
                File.AppendAllText(Path.Combine(run.Dir, "map", "tutorial1.txt"), "deco\t0\t0\t0\t100\t50\t0\t0\t0\t0\t1\tt\tf\t0\tback\tf\t0\twall\t1\n");
                run.Answer(DialogResult.Yes);
                run.Play("*50", "Z", "*80", "S", "*5");
                Plane wall = (Plane)run.Get<List<GameObject3D>>("decos").Single(d => d.name == "wall");
                float tw, th;
                DxLibDLL.DX.GetGraphSizeF(wall.grahandle, out tw, out th);
                DxLibDLL.DX.VERTEX3D[] vertexes = (DxLibDLL.DX.VERTEX3D[])typeof(Plane).GetField("vertexes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wall);
                Assert.Equal(2000 / tw, vertexes[1].u, 3);
                Assert.Equal(1f, vertexes[0].v);
            }
        }

        [Fact]
        public void OnASlopeThePlayersShadowLiesFlatAboveItsFeet()
        {
            using (GameRun run = new GameRun())
            {
                // ground1 turned 0.2 rad about z: the player lands on the slope.
                string map = Path.Combine(run.Dir, "map", "tutorial1.txt");
                File.WriteAllText(map, File.ReadAllText(map).Replace("200\t200\t0\t0\t0\t1\tf\tf\tn\ttop\tf\t0\tground1", "200\t200\tr0\tr0\tr0.2\t1\tf\tf\tn\ttop\tf\t0\tground1"));
                run.Answer(DialogResult.Yes);
                run.Play("*50", "Z", "*80", "S", "*60");
                Assert.Equal("ground1", Player(run).overobject.name);
                object shadow = typeof(Box).GetField("shadow", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Player(run));
                DxLibDLL.DX.VERTEX3D[] vertexes = (DxLibDLL.DX.VERTEX3D[])typeof(Shadow).GetField("vertexes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(shadow);
                // All corners are raised alike: one height, above the feet.
                float y = Assert.Single(vertexes.Select(v => v.pos.y).Distinct());
                Assert.True(y > Player(run).pos0.y);
            }
        }

        [Fact]
        public void ARowEndingInAControlCodeEndsThereAndZGoesOnToTheNext()
        {
            using (GameRun run = new GameRun())
            {
                File.WriteAllText(Path.Combine(run.Dir, "message", "tut_talk1.txt"), "ほむら\tいち\\n\t\t\t\nまどか\tに\\w\t\t\t\nほむら\t……\t\t\t\n");
                run.Answer(DialogResult.Yes);
                run.Play("*50", "Z", "*70");
                Assert.Contains("ほむら | いち", Last(run));
                run.More("Z", "*50");
                Assert.Contains("まどか | に", Last(run));
            }
        }

        [Theory]
        [InlineData("Z")]
        [InlineData("S")]
        public void TheModeCodeChangesTheModeAndDropsTheRestOfTheTalk(string key)
        {
            using (GameRun run = new GameRun())
            {
                File.WriteAllText(Path.Combine(run.Dir, "message", "tut_talk1.txt"), "ほむら\tいち\t\t\t\nほむら\tに\t\t\tmode3\tmusic1\nほむら\tさん\t\t\t\n");
                run.Answer(DialogResult.Yes);
                run.Play("*50", "Z", "*70", key, "*75");
                Assert.Equal(Config.GAMEMODE.END, Config.GMode);
                Assert.True(Message.ismessagefinished);
                Assert.True(run.Printed("二次創作ゲーム作品"));
                Assert.False(run.Printed("さん"));
                // The mode code returns at once: music1 after it in the row is not run.
                Assert.NotEqual(DataSet.GetSound(1), DataSet.musichandle);
            }
        }
    }
}
