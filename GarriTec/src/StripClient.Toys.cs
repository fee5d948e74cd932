using System;
using System.Net.Sockets;
using UnityEngine;
using GarriTec.Net;

namespace GarriTec
{
    // =====================================================================
    // GarriTec — сосед. Челейка в настоящем окне macOS, игровой вид.
    // =====================================================================

    public partial class StripClient : MonoBehaviour
    {
        private bool Confirm(string key, string label, GUIStyle style, params GUILayoutOption[] options)
        {
            // The first click only arms the button. The action happens on the second click while
            // it is armed, and Arm decides that.
            bool armed = IsArmed(key);
            return GUILayout.Button(armed ? L("Точно? ") + label : label,
                armed ? _btnDanger : style, options) && Arm(key);
        }
        // Мячик соразмерен герою: радиус — доли роста.
        private float BallR { get { return 2.5f * HeroPx(_px); } }
        // Пиксели экрана на юнит плота.
        private static float PxPerUnit { get { return Screen.width / PlotW; } }

        // Прямоугольник хозяйского дома в мире (стройка не считается); нет дома —
        // запасной прямоугольник у середины экрана.
        private Rect HomeRect()
        {
            foreach ((Rect r, int id) in _buildingRects)
            {
                BuildingView b = FindBuilding(id);
                if (b != null && !b.site && (Def(b.kind)?.home ?? false)) return r;
            }
            // When there is no home, the fallback rectangle has zero height, so only its x extent
            // is used.
            return new Rect(Screen.width * 0.45f, 0f, Screen.width * 0.1f, 0f);
        }
        // Домашние игрушки (сумка с кормом, птицы): только дома.
        private bool ToysHere { get { return _view != null && _view.home && !Away && !_houseOpen; } }
        // Мячик виден везде, куда приезжают, не только в домашнем режиме.
        private bool BallHere { get { return _view != null && !Away && !_houseOpen; } }

        // Хоть один живой (не бот) другой игрок на плоте?
        private bool BallShared()
        {
            foreach (HeroView h in _view?.heroes ?? Array.Empty<HeroView>())
                if (h.id != _me && string.IsNullOrEmpty(h.bot)) return true;
            return false;
        }

        private void DrawToys(float W, float k, float gy, int px, bool repaint)
        {
            if (!BallHere) { _fetch = Fetch.None; _ballCarried = false; return; }
            int fp = HeroPx(px); // физический пиксель сцены
            float ballR = BallR;
            _ballGy = gy;
            // The ball belongs to the plot. On arrival all local state is reset, and we ask the
            // neighbours where the ball is; their answer comes through OnBall.
            if (_ballPlot != _view.plot) // мячик не переезжает между плотами: приехали — он свой
            {
                _ballPlot = _view.plot; _bx = -1f; _ballRemoteHeld = false;
                _ballCarried = false; _fetch = Fetch.None; _rally = 0;
                Send(Cmd.BallAsk()); // спросить у соседей — где мячик на этом плоте
            }
            if (_bx < 0f && _buildingRects.Count > 0) // первое появление: у своего дома, на земле
            { Rect home = HomeRect(); _bx = Mathf.Min(W - 20 * fp, home.xMax + 8 * fp) / k; _bh = _bvx = _bvy = 0f; }
            // _bx stays at -1 until buildings are loaded and a spawn spot can be taken beside the
            // home.
            if (_bx < 0f) return; // здания ещё не загружены — до следующего кадра

            if (ToysHere) DrawSeedBag(W, k, gy, px, repaint);
            if (repaint) StepBall(k, gy, ballR);

            if (!_ballCarried)
            {
                Shadow(_ballPos.x, gy, 5 * fp, Mathf.Clamp01((gy - ballR - _ballPos.y) / (40f * fp)));
                // This alternates between the two ball frames every quarter turn of _ballSpin.
                int f = Mathf.FloorToInt(Mathf.Repeat(_ballSpin, Mathf.PI) / (Mathf.PI / 2f)) % 2;
                Matrix4x4 prev = BeginScale(SquashScale(SquashBall), new Vector2(_ballPos.x, _ballPos.y + ballR));
                _ballRect = DrawSprite(PixelArt.Outlined(BallFrames[f], BallPal), _ballPos.x, _ballPos.y + ballR, fp);
                EndScale(prev);
                // The hit box is 3 scene pixels wider than the sprite on each side, which makes
                // the small ball easier to grab.
                _ballRect = new Rect(_ballRect.x - 3 * fp, _ballRect.y - 3 * fp, _ballRect.width + 6 * fp, _ballRect.height + 6 * fp);
                if (_rally > 0 && Time.time - _rallyAt < 8f)
                    Pill(L("пасов: {0}", _rally), _ballPos.x, _ballRect.y - 20f * _ui, // над мячиком (_ui-px)
                        _rally >= 10 ? new Color32(190, 120, 20, 230) : new Color32(20, 24, 30, 200), _small);
            }
            else _ballRect = Rect.zero;

            if (ToysHere) DrawBirds(W, k, gy, px, repaint);
        }

        // Мячик ведётся в юнитах (_bx/_bh, _bvx/_bvy); _ballPos/_ballVel — их пиксели при плотности k.
        private void StepBall(float k, float gy, float r)
        {
            float dt = Mathf.Min(Time.deltaTime, 0.1f);
            if (_ballDrag)
            {
                Vector2 c = StripWindow.CursorInWindow(); // пиксели ОКНА, можно за край
                _bx = Mathf.Clamp(c.x / k, BallWall, 99.5f);
                _bh = Mathf.Clamp((gy - r - c.y) / k, 0f, BallCeil);
                _bvx = _bvy = 0f;
                // Only samples from the last 0.1 seconds are kept, so the release
                // speed reflects the final flick rather than the whole drag.
                _ballTrail.Add((new Vector2(_bx, _bh), Time.time));
                while (_ballTrail.Count > 0 && Time.time - _ballTrail[0].Item2 > 0.1f) _ballTrail.RemoveAt(0);
                // While dragging, the position is sent at most once per 0.1 seconds
                // with the held flag set, so neighbours follow the hand without a flood of
                // messages.
                if (Time.time - _ballSentAt > 0.1f) { _ballSentAt = Time.time; Send(Cmd.BallThrow(_bx, _bh, 0f, 0f, true)); }
            }
            else if (_ballRemoteHeld) // сосед держит мячик на руках: следуем за ним
            {
                // Exponential smoothing with rate 14 does not depend on the frame rate. At 60 fps
                // each frame closes about 21 percent of the gap to the neighbour's hand.
                _bx = Mathf.Lerp(_bx, _heldX, 1f - Mathf.Exp(-14f * dt));
                _bh = Mathf.Lerp(_bh, _heldH, 1f - Mathf.Exp(-14f * dt));
            }
            else if (!_ballCarried) // полёт/покой: фиксированными шагами независимо от кадров
            {
                float prevVx = _bvx;
                _ballAcc += dt;
                // This is a fixed-step accumulator: leftover time carries over to the next frame,
                // so the flight is the same at any frame rate and matches the replay that OnBall
                // does with the same BallTick.
                while (_ballAcc >= BallStep) { _ballAcc -= BallStep; BallTick(); }
                _ballSpin += (_bvx + prevVx) * 0.5f * dt / 0.5f; // обороты идут за средней скоростью
            }
            // The carried ball is where the dog holds it (CarryBall), not at the frozen units.
            if (_ballCarried) return;
            // Множитель k мог смениться — юниты те же, пиксели перерисовываются с новой плотности.
            _ballPos = new Vector2(_bx * k, gy - r - _bh * k);
            _ballVel = new Vector2(_bvx * k, -_bvy * k);
        }

        private void BallTick()
        {
            // A ball at rest on the ground is skipped entirely. Without this early return, gravity
            // would pile up downward speed every step and the next throw would start with it.
            if (_bh <= 0f && _bvy == 0f && _bvx == 0f) return; // покой: не копим вертикальную скорость от гравитации
            _bvy -= BallG / 120f; // гравитация на шаг
            _bx += _bvx * BallStep;
            _bh += _bvy * BallStep;
            if (_bh <= 0f)
            {
                _bh = 0f;
                // A landing faster than 12 units per step squashes the sprite. A landing faster
                // than 5 rebounds at 55 percent, so a drop at -20 bounces up at 11. Anything
                // slower just stops, which keeps the ball from jittering forever.
                if (_bvy < 0f) { if (_bvy < -12f) Squash(SquashBall); _bvy = _bvy < -5f ? -_bvy * 0.55f : 0f; _bvx *= 0.85f; }
                _bvx *= Mathf.Exp(-1.6f * BallStep); // трение о землю
                // Below 0.15 the horizontal speed snaps to zero, so the exponential friction
                // reaches a full stop and the rest check at the top of BallTick can fire.
                if (Mathf.Abs(_bvx) < 0.15f) _bvx = 0f;
            }
            // The ceiling at 9 units and the walls at 0.5 and 99.5 match the clamps used while
            // dragging. Walls keep 60 percent of the speed and reverse its direction.
            if (_bh > BallCeil) { _bh = BallCeil; _bvy = -Mathf.Abs(_bvy) * 0.5f; }
            if (_bx < BallWall) { _bx = BallWall; _bvx = Mathf.Abs(_bvx) * 0.6f; }
            if (_bx > 99.5f) { _bx = 99.5f; _bvx = -Mathf.Abs(_bvx) * 0.6f; }
        }

        private void OnBall(ServerMsg m)
        {
            if (_view == null || m.plot != _view.plot) return; // чужой уголок
            // Rally: бросок/поимка принесли текущую длину цепочки — локальный счётчик.
            if (m.brally > 0 || !m.bheld) { _rally = m.brally; _rallyAt = Time.time; }
            if (m.brally > 0 && m.brally % 10 == 0 && !m.bheld) Specks(_ballPos, 16, "#ffd23f", 120f * _ui, 0.7f, HeroPx(_px), 200f * _ui);
            // Our own throws come back as echoes and are dropped here. The rally counter above
            // still updates from them, so both sides count the same chain.
            if (m.bby == _me) return; // эхо своего жеста
            // Свой драг неприкосновенен: пока держим мячик, чужие жесты не применяем.
            if (_ballArm) return;
            _ballPlot = _view.plot; _ballCarried = false; _fetch = Fetch.None;
            if (m.bheld) // держит сосед: следуем за ним, бросок — когда отпустит
            {
                // The ball starts at the hand only when it has no position yet. Otherwise it would
                // glide across the whole strip from the -1 placeholder.
                if (!_ballRemoteHeld && _bx < 0f) { _bx = m.bx; _bh = m.bh; } // сразу у ладони — не проехать через весь уголок
                _ballRemoteHeld = true; _heldX = m.bx; _heldH = m.bh; return;
            }
            _ballRemoteHeld = false;
            _bx = m.bx; _bh = m.bh; _bvx = m.bvx; _bvy = m.bvy; _ballAcc = 0f;
            // Пересчёт по прошедшему: приехали во время полёта — мячик там, где был бы у нас
            // (те же шаги; не больше 1200 шагов моделирования).
            // bage — серверный возраст броска.
            for (int i = 0, n = Mathf.Min(1200, Mathf.RoundToInt(m.bage / BallStep)); i < n; i++) BallTick();
            // Мячик летит: питомец бежит за ним.
            if (MyPetHero() != null && Mathf.Abs(_bvx) + Mathf.Abs(_bvy) > 1f) StartFetch();
        }

        // Мячик интерактивен, пока его держат или курсор над ним.
        private bool BallInteractive(Vector2 p) { return _ballArm || (BallHere && _ballRect.Contains(p)); }

        private bool HandleBallDrag(Event e)
        {
            if (!BallHere) return false;
            if (e.type == EventType.MouseDown && e.button == 0 && _ballRect.Contains(e.mousePosition))
            {
                _ballArm = true; _ballDrag = false; _ballRemoteHeld = false; _ballTrail.Clear(); _fetch = Fetch.None;
                e.Use(); return true;
            }
            if (!_ballArm) return false;
            if (e.type == EventType.MouseDrag) { _ballDrag = true; e.Use(); return true; }
            else if (e.type == EventType.MouseUp || e.rawType == EventType.MouseUp) // резерв: если окно уже отпустило кнопку
            { ReleaseBall(); e.Use(); return true; }
            return false;
        }

        // Резерв: кнопку отпустили, а IMGUI не прислал MouseUp — отпускаем мячик по опросу кнопки.
        private void UpdateBallDrag()
        {
            // Polling the button only works in the native window, so elsewhere release relies on
            // the MouseUp event alone.
            if (!_ballArm || !StripWindow.IsNative) return;
            if (!StripWindow.LeftButtonDown()) ReleaseBall();
        }

        private void ReleaseBall()
        {
            if (!_ballArm) return;
            bool dragged = _ballDrag;
            _ballArm = _ballDrag = false;
            if (dragged && _ballTrail.Count >= 2)
            {
                (Vector2 p0, float t0) = _ballTrail[0];
                (Vector2 p1, float t1) = _ballTrail[_ballTrail.Count - 1]; // трейл — только последние мгновения
                // Throw speed is the distance across the short trail divided by its time span,
                // floored at 16 ms so that two samples taken in the same instant cannot divide by
                // zero. The result is capped at 90 units per second.
                Vector2 vel = Vector2.ClampMagnitude((p1 - p0) / Mathf.Max(0.016f, t1 - t0), BallMaxV);
                _bvx = vel.x; _bvy = vel.y;
            }
            else { _bvx = UnityEngine.Random.Range(-2.5f, 2.5f); _bvy = 17f; } // простой клик — подбросить вверх
            _ballAcc = 0f;
            Send(Cmd.BallThrow(_bx, _bh, _bvx, _bvy, false));
            StartFetch();
        }

        // Пинок питомца: скорость в экранных пикселях переводится в юниты (PxPerUnit).
        private void PetKick(Vector2 velPx)
        {
            float unitPx = PxPerUnit;
            _bvx = velPx.x / unitPx; _bvy = -velPx.y / unitPx; _ballAcc = 0f;
            // The extra flag marks a pet kick, which is not counted toward the rally chain.
            Send(Cmd.BallThrow(_bx, _bh, _bvx, _bvy, false, true)); // пинок питомца, не в раллийную цепочку
        }

        // Питомец, который побежит за мячиком: свой, дома, не спит, в настроении.
        private HeroView MyPetHero()
        {
            HeroView me = MyHero();
            return me?.pet != null && !string.IsNullOrEmpty(me.pet.pkind) && me.pet.paway_min <= 0
                && me.anim != "sleep" && me.pet.pmood >= 20 ? me : null;
        }

        // «Хочу играть»: питомец бежит за мячиком; _fetchUntil — лимит погони.
        private void StartFetch()
        {
            if (MyPetHero() == null) return;
            _fetch = Fetch.Chase; _fetchUntil = Time.time + 15f; _catBats = 0;
        }

        // Бег своего питомца за мячиком.
        private bool PetFetch(HeroView h, float shown, float k, float gy, ref float target, ref float speed)
        {
            if (_fetch == Fetch.None || h.id != _me || !BallHere) return false;
            // The chase ends when its time limit runs out or when the player grabs the ball, and
            // any carried ball is let go.
            if (Time.time > _fetchUntil || _ballArm) { _fetch = Fetch.None; _ballCarried = false; return false; }
            string kind = h.pet.pkind;
            float ball = _ballPos.x / k;
            if (_fetch == Fetch.Chase)
            {
                target = Mathf.Clamp(ball, 1f, 99f);
                speed = kind == "dog" ? 14f : kind == "cat" ? 12f : 5f;
                bool touch = _ballPos.y > gy - BallR - 8 * HeroPx(_px); // высота груди
                if (Mathf.Abs(shown - ball) > 1.4f || !touch) return true;
                // When another live, non-bot player is on the plot, the pet does not take the
                // ball, so the shared ball stays in play.
                if (BallShared()) { _fetch = Fetch.None; return true; } // с другом играет он; общий мяч не заберём
                float toward = shown <= ball ? 1f : -1f;
                // A dog picks the ball up and carries it. A cat bats it up to three times. Any
                // other pet nudges it once and stops.
                if (kind == "dog") { _fetch = Fetch.Carry; _ballCarried = true; _bvx = _bvy = 0f; }
                else if (kind == "cat") { PetKick(new Vector2(toward * UnityEngine.Random.Range(260f, 460f) * _ui, -UnityEngine.Random.Range(160f, 320f) * _ui)); if (++_catBats >= 3) _fetch = Fetch.None; }
                else { PetKick(new Vector2(toward * 140f * _ui, -40f * _ui)); _fetch = Fetch.None; }
                return true;
            }
            // Carry (собака): к владельцу, потом бросить.
            float owner = ShownUnits(h) + (h.dir < 0 ? -2.5f : 2.5f);
            target = Mathf.Clamp(owner, 1f, 99f);
            speed = 10f;
            // Within 0.4 units of the owner, the dog drops the ball. Its pixel position is
            // converted back to units first so that the physics continues from where it was drawn.
            if (Mathf.Abs(shown - target) < 0.4f)
            {
                _ballCarried = false; _bx = _ballPos.x / k; _bh = Mathf.Max(0f, (_ballGy - BallR - _ballPos.y) / k);
                PetKick(new Vector2((shown < ShownUnits(h) ? 1f : -1f) * 40f * _ui, -120f * _ui));
                _fetch = Fetch.None;
                _hearts.Add((new Vector2(shown * k, gy - 20 * HeroPx(_px)), Time.time));
                Moment("fetch", L("{0} принёс мячик", h.pet.pname), shown * k, 0.1f);
            }
            return true;
        }

        private void CarryBall(Rect petRect, bool left)
        {
            if (!_ballCarried) return;
            int fp = HeroPx(_px);
            _ballPos = new Vector2(left ? petRect.x + 2 * fp : petRect.xMax - 2 * fp, petRect.y + petRect.height * 0.55f);
            DrawSprite(PixelArt.Outlined(BallFrames[0], BallPal), _ballPos.x, _ballPos.y + BallR, fp);
        }

        // ---------- Кормилица (для своих, у хозяйского дома; птицы — для всех) ----------

        private void DrawSeedBag(float W, float k, float gy, int px, bool repaint)
        {
            int fp = HeroPx(px);
            Rect home = HomeRect(); // своё здание: сумка и птицы у своего дома
            float x = Mathf.Max(12 * fp, home.x - TrophyShelfSpan(fp) - 8 * fp);
            _seedRect = DrawSprite(PixelArt.Outlined(SeedBagArt, SeedBagPal), x, gy, fp);
            if (!repaint) return;
            Rect hit = new Rect(_seedRect.x - 3 * fp, _seedRect.y - 3 * fp, _seedRect.width + 6 * fp, _seedRect.height + 5 * fp);
            _buttons.Add((hit, () => ScatterSeeds(W, gy, x, fp)));
            if (hit.Contains(StripWindow.CursorInWindow()))
                Pill(L("Покормить птиц"), hit.center.x, hit.y - 20f * _ui, new Color32(20, 24, 30, 200), _small);
        }

        private void ScatterSeeds(float W, float gy, float bagX, int fp)
        {
            // There is a 1.5 second cooldown between scatters, and the grain list is capped at 40
            // in total.
            if (Time.time < _seedCd) return; // не спамим кормом
            _seedCd = Time.time + 1.5f;
            float side = bagX < W / 2f ? 1f : -1f;
            for (int i = 0; i < 12; i++)
            {
                float gx = Mathf.Clamp(bagX + side * UnityEngine.Random.Range(10f, 60f) * fp * 0.5f, 4f, W - 4f);
                if (_grains.Count < 40) _grains.Add(gx);
            }
            Specks(new Vector2(bagX + side * 4f * fp, gy - 6 * fp), 10, "#e8d4a0", 90f * _ui, 0.5f, 0.8f * fp, 300f * _ui,
                new Vector2(side * 60f * _ui, 0f)); // вылет на сторону рассыпки
            // A flock is scheduled only when no flock is pending and no birds are present, so
            // repeated feeding does not stack arrivals.
            if (_birdsAt < 0f && _birds.Count == 0) _birdsAt = Time.time + UnityEngine.Random.Range(1.2f, 2.5f);
        }

        private void DrawBirds(float W, float k, float gy, int px, bool repaint)
        {
            int fp = HeroPx(px); // физический пиксель сцены
            float g = Mathf.Max(1, fp);
            foreach (float x in _grains)
                Fill(new Rect(Mathf.Round(x), gy - g, g, g), "#e8d4a0");
            // Non-repaint IMGUI passes only draw. Simulating here as well would advance the birds
            // several times per frame.
            if (!repaint) { DrawBirdSprites(fp); return; }
            // dt ограничен 50 мс, чтобы птица не проскакивала зерно за один шаг.
            float dt = Mathf.Min(Time.deltaTime, 0.05f);

            // спуск стаи, когда подошло время и есть корм
            if (_birdsAt >= 0f && Time.time >= _birdsAt && _grains.Count > 0)
            {
                _birdsAt = -1f;
                int n = UnityEngine.Random.Range(2, 5);
                for (int i = 0; i < n; i++)
                {
                    bool fromLeft = UnityEngine.Random.value < 0.5f;
                    float nearSeed = _grains[UnityEngine.Random.Range(0, _grains.Count)] + UnityEngine.Random.Range(-10f, 10f) * fp;
                    _birds.Add(new Bird { pos = new Vector2(fromLeft ? -10 * fp : W + 10 * fp, UnityEngine.Random.Range(0.1f, 0.4f) * (gy - 20 * fp)), tx = Mathf.Clamp(nearSeed, 4f, W - 4f), left = !fromLeft, leaveAt = Time.time + UnityEngine.Random.Range(10f, 16f) });
                }
            }

            // The loop runs backwards because a bird that has flown off is removed in the middle
            // of it.
            for (int i = _birds.Count - 1; i >= 0; i--)
            {
                Bird b = _birds[i];
                switch (b.state)
                {
                    case 0: // заходит на посадку
                        Vector2 entry = new Vector2(b.tx, gy);
                        Vector2 dEntry = entry - b.pos;
                        float rateE = 260f * _ui;
                        // The first landing also starts the pets' chase timer 2 to 5 seconds
                        // later, but only if no timer is already running.
                        if (dEntry.magnitude <= rateE * dt) { b.pos = entry; b.state = 1; b.next = Time.time + 0.4f; if (_dogChaseAt < 0f) _dogChaseAt = Time.time + UnityEngine.Random.Range(2f, 5f); }
                        else b.pos += dEntry.normalized * rateE * dt;
                        b.left = dEntry.x < 0f;
                        break;
                    case 1: // клюёт или прыгает
                        // A bird leaves when its stay runs out, when no grain has been left for 2
                        // seconds after its next action, or when something frightens it.
                        if (Time.time > b.leaveAt || (_grains.Count == 0 && Time.time > b.next + 2f) || Scared(b.pos.x, k))
                        { Flee(b); break; }
                        if (Time.time >= b.next)
                        {
                            int ni = NearestGrain(b.pos.x);
                            // Only a grain within 4 scene pixels can be eaten. Otherwise the bird
                            // hops toward the nearest grain, at most 6 scene pixels per hop.
                            if (ni >= 0 && Mathf.Abs(_grains[ni] - b.pos.x) < 4 * fp)
                            {
                                b.peckUntil = Time.time + 0.35f;
                                _grains.RemoveAt(ni);
                                b.next = Time.time + UnityEngine.Random.Range(0.6f, 1.2f);
                            }
                            else
                            {
                                float dx = Mathf.Clamp((ni >= 0 ? _grains[ni] : b.pos.x + UnityEngine.Random.Range(-8f, 8f) * fp) - b.pos.x, -6 * fp, 6 * fp);
                                b.vel = new Vector2(dx / 0.25f, -90f * _ui); // подскок
                                b.left = dx < 0f;
                                b.next = Time.time + UnityEngine.Random.Range(0.5f, 1.4f);
                            }
                        }
                        if (b.vel != Vector2.zero)
                        {
                            b.vel.y += 720f * _ui * dt; // гравитация
                            b.pos += b.vel * dt;
                            if (b.pos.y >= gy) { b.pos.y = gy; b.vel = Vector2.zero; }
                        }
                        break;
                    default: // 2: улетает
                        b.vel.y -= 200f * _ui * dt;
                        b.pos += b.vel * dt;
                        if (b.pos.y < -20 * fp || b.pos.x < -20 * fp || b.pos.x > W + 20 * fp) _birds.RemoveAt(i);
                        break;
                }
            }
            // With no birds left, the chase timer is cleared, so pets stop hunting.
            if (_birds.Count == 0) _dogChaseAt = -1f;
            // охота сорвалась — освобождаем
            if (_hunter >= 0 && Time.time > _dogChasedAt + 4f) { _hunter = -1; _hunt = Hunt.None; }
            // Leftover grain disappears 25 seconds after the last scatter once no birds are
            // present or on the way.
            if (_birds.Count == 0 && _birdsAt < 0f && _grains.Count > 0 && Time.time > _seedCd + 25f) _grains.Clear();
            DrawBirdSprites(fp);
        }

        private void DrawBirdSprites(int fp)
        {
            foreach (Bird b in _birds)
            {
                string[] art = b.state == 1 && b.vel == Vector2.zero
                    ? (Time.time < b.peckUntil ? SparrowPeck : SparrowStand)
                    : (Mathf.FloorToInt(Time.time * 14f + b.tx) % 2 == 0 ? SparrowFly1 : SparrowFly2);
                // The shadow is drawn only when the bird stands on the ground.
                if (b.state == 1 && b.vel == Vector2.zero) Shadow(b.pos.x, b.pos.y, 6 * fp, 0f); // под ногами, только на земле
                DrawSprite(PixelArt.Outlined(art, SparrowPal), b.pos.x, b.pos.y, fp, b.left);
            }
        }

        // Собака бежит к ближайшей клюющей птице, когда подошло время погони.
        private bool DogChase(float shown, float k, ref float target, ref float speed)
        {
            if (!ToysHere || _dogChaseAt < 0f || Time.time < _dogChaseAt) return false;
            Bird prey = null;
            foreach (Bird b in _birds)
                if (b.state == 1 && (prey == null || Mathf.Abs(b.pos.x / k - shown) < Mathf.Abs(prey.pos.x / k - shown)))
                    prey = b;
            if (prey == null) return false;
            target = Mathf.Clamp(prey.pos.x / k, 1f, 99f);
            speed = 15f;
            _dogChasedAt = Time.time;
            return true;
        }

        // Кошка охотится: подкрадывается, виляет, прыгает, потом умывается.
        private Hunt CatHunt(HeroView h, float shown, float k, ref float target, ref float speed)
        {
            // Only one pet hunts at a time. Every other pet gets None while _hunter is held by
            // someone else.
            if (_hunter >= 0 && _hunter != h.id) return Hunt.None;
            Bird prey = null;
            foreach (Bird b in _birds)
                if (b.state == 1 && (prey == null || Mathf.Abs(b.pos.x / k - shown) < Mathf.Abs(prey.pos.x / k - shown)))
                    prey = b;
            bool ready = ToysHere && _dogChaseAt >= 0f && Time.time >= _dogChaseAt;
            // Pounce and Groom always run to completion even when the prey has gone or the timer
            // has lapsed. The other states give up and release the hunter.
            if ((prey == null || !ready) && _hunt != Hunt.Groom && _hunt != Hunt.Pounce)
            {
                if (_hunter == h.id) { _hunter = -1; _hunt = Hunt.None; }
                return Hunt.None;
            }
            _hunter = h.id;
            // Each hunting frame refreshes the timestamp, so the four-second release in DrawBirds
            // only fires when the hunt stalls.
            _dogChasedAt = Time.time;
            if (prey != null) _huntBirdX = prey.pos.x / k;
            float side = _huntBirdX >= shown ? 1f : -1f;
            switch (_hunt)
            {
                case Hunt.None:
                case Hunt.Stalk:
                    _hunt = Hunt.Stalk;
                    // The cat stalks to a point 6.5 units short of the bird, on its own side, at
                    // 2.2 units per second.
                    target = Mathf.Clamp(_huntBirdX - side * 6.5f, 1f, 99f);
                    speed = 2.2f;
                    if (Mathf.Abs(shown - target) < 0.2f) { _hunt = Hunt.Wiggle; _huntUntil = Time.time + 0.9f; }
                    break;
                case Hunt.Wiggle:
                    target = shown;
                    speed = 0f;
                    if (Time.time >= _huntUntil)
                    {
                        _hunt = Hunt.Pounce;
                        _pounceFrom = shown;
                        _pounceTo = Mathf.Clamp(_huntBirdX, 1f, 99f);
                        if (h.id == _me)
                            Moment("hunt", L("{0} охотится на воробьёв", h.pet.pname), (shown + _pounceTo) / 2f * k, 0.15f);
                    }
                    break;
                case Hunt.Pounce:
                    target = _pounceTo;
                    speed = 24f;
                    if (Mathf.Abs(shown - _pounceTo) < 0.2f)
                    {
                        _hunt = Hunt.Groom;
                        _huntUntil = Time.time + 2.5f;
                        Squash(SquashPet(h.id));
                    }
                    break;
                case Hunt.Groom:
                    target = shown;
                    speed = 0f;
                    // After grooming, the cat stalks again if prey is still there. Otherwise the
                    // hunter slot is freed.
                    if (Time.time >= _huntUntil) _hunt = prey == null ? Hunt.None : Hunt.Stalk;
                    if (_hunt == Hunt.None) _hunter = -1;
                    break;
            }
            return _hunt;
        }

        private float PounceProgress(float shown)
        {
            // When the start and end of the pounce coincide, progress counts as complete, which
            // avoids dividing by zero.
            if (Mathf.Abs(_pounceTo - _pounceFrom) < 0.01f) return 1f;
            return Mathf.Clamp01(Mathf.Abs(shown - _pounceFrom) / Mathf.Abs(_pounceTo - _pounceFrom));
        }

        private bool DogChasedRecently { get { return Time.time < _dogChasedAt + 25f; } }

        private int NearestGrain(float x)
        {
            int best = -1;
            for (int i = 0; i < _grains.Count; i++)
                if (best < 0 || Mathf.Abs(_grains[i] - x) < Mathf.Abs(_grains[best] - x)) best = i;
            return best;
        }

        // Птиц пугают близкие герои, их питомцы (кроме крадущейся кошки) и быстро летящий мячик.
        private bool Scared(float x, float k)
        {
            float r = 6f * k;
            if (_view?.heroes != null) foreach (HeroView h in _view.heroes)
                if (Mathf.Abs(ShownUnits(h) * k - x) < r * 0.6f) return true;
            if (_view?.heroes != null) foreach (HeroView h in _view.heroes)
                if (!(h.id == _hunter && (_hunt == Hunt.Stalk || _hunt == Hunt.Wiggle))
                    && _petShown.TryGetValue(h.id, out float pr) && Mathf.Abs(pr * k - x) < r) return true;
            // A loose ball scares birds only within half the radius, and only when its speed is
            // above the threshold.
            return !_ballCarried && Mathf.Abs(_ballPos.x - x) < r * 0.5f && _ballVel.sqrMagnitude > 100f * _ui * _ui;
        }

        private void Flee(Bird b)
        {
            b.state = 2;
            float dir = UnityEngine.Random.value < 0.5f ? -1f : 1f;
            b.vel = new Vector2(dir * UnityEngine.Random.Range(180f, 280f) * _ui, -UnityEngine.Random.Range(200f, 300f) * _ui);
            b.left = dir < 0f;
        }

        // ---------- Обмен (светлая панель окна) ----------

        private PriceView Price(string item) { return Array.Find(_prices, (PriceView p) => p.item == item); }

        // msg обмена: trade (открыть/обновить) / trade_closed (отменился или принят)
        private bool HandleTradeMsg(ServerMsg m)
        {
            switch (m.t)
            {
                case "trade":
                    // A notice is shown only for an incoming offer we did not already have.
                    // Updates to the same trade stay silent.
                    if (!m.mine && !(_trade != null && _trade.id == m.id)) { Notify(L("Обмен от {0}", m.from_name)); }
                    _trade = m; return true;
                case "trade_closed":
                    if (_trade != null && _trade.id == m.id) _trade = null;
                    _log.Add((m.text, false, Time.time)); if (_log.Count > 40) _log.RemoveAt(0); return true; // «обмен отменён/принят»
                default: return false;
            }
        }

        // Быстрый вход в обмен с полосы: заметная плашка — открывает окно обмена.
        private void DrawTradeStripButton(float W, float top)
        {
            if (_trade == null) return;
            string label = !_trade.mine && !_trade.accepted
                ? L("Обмен от {0} · открыть", _trade.from_name)
                : (_trade.mine && _trade.accepted ? L("{0} согласен · подтвердить", _trade.to_name) : null);
            if (label == null) return;
            Button(label, W - 6f * _ui, top + 24f * _ui, new Color32(120, 84, 40, 235),
                () => OpenPanel(Panel.Exchange));
        }

        private int Picker(int idx, string[] options)
        {
            if (options.Length == 0) return 0;
            // The double modulo maps negative or oversized indices into range, so -1 with 3
            // options becomes 2. Empty options give 0.
            idx = ((idx % options.Length) + options.Length) % options.Length;
            if (GUILayout.Button("‹", _sq)) idx = (idx + options.Length - 1) % options.Length;
            GUILayout.Label(ItemName(options[idx]), _chipOn, GUILayout.Width(80f * _ui));
            if (GUILayout.Button("›", _sq)) idx = (idx + 1) % options.Length;
            return idx;
        }
    }
}
