/*
 * Groups several helpers: a job-type bit test, parsing of login credential JSON into either an
 * error or a validated credentials object, error helpers that turn error codes into locale keys,
 * and currency-to-integer conversion. The rest is a piecewise spline component and three
 * behaviours that use it. The spline stores one shared point array, where every third point is a
 * joint and the two points between joints shape each four-point segment. BSplinePathController and
 * BSplineStepFollow move their own transform along the spline from a normalized 0..1 progress
 * value. BSplinePlacer creates copies of prefabs at evenly spaced parameters.
 */
using System;
using System.Collections;
using Sfs2X.Entities.Data;

using TaldaRio.Extensions;


namespace TaldaRio {

    internal static class JobTypeExt {
        /// <summary>
        /// Casts the job type to a byte and tests whether all bits of flag are set. For example, a
        /// flag of 0x3 matches only when both low bits are set, a flag of 0 always matches, and a
        /// flag above 0xFF can never match.
        /// </summary>
        internal static bool Has(this TalsavikConnection.JobType jobType, uint flag) {
            return ((byte)jobType & flag) == flag;
        }
    }

    /// <summary>
    /// Instances come only from Parse, because the constructor is private. All fields are readonly
    /// once parsing has finished.
    /// </summary>
    public class TalsavikCredentials {
        public readonly string Username;
        public readonly string Password;
        public readonly long IdUser;
        public readonly int  IdVideoGame;
        public readonly bool ShowPubli;
        public readonly string  Environment;
        public readonly string  Locale;
        public readonly string  AuthType;
        public readonly string  TalsavikToken;

        public struct Error {
            public readonly ErrorCode ErrorCode;
            public readonly string    ErrorMessage;
            internal Error(ErrorCode errorCode, string errorMessage) { ErrorCode = errorCode; ErrorMessage = errorMessage;}
            public static Error ParseError() { return new Error(ErrorCode.ParseError, "Error parsing credentials json"); }
            public static Error HTTPError(string msg) { return new Error(ErrorCode.HTTPError, msg); }
        }

        /// <summary>
        /// The numeric values matter. Codes 1 to 10 match the server's errorCode values in
        /// GetError. IsNetworkError treats everything from HTTPError (11) upward as a network
        /// problem. GetLocaleKey builds its key from the integer value, so renumbering changes
        /// behaviour.
        /// </summary>
        public enum ErrorCode {
            ExpiredToken = 1,
            InvalidToken = 2,
            UserCreationError = 3,
            Maintenance = 4,
            ExternalApiError = 5,
            InvalidUserPassword = 6,
            InvalidSession = 7,
            RepeatedEmail = 8,
            InvalidRegistrationData = 9,
            AlreadyLogged = 10,
            HTTPError = 11,
            ParseError = 12,
            Unknown = 13
        }

    

        /// <summary>
        /// Missing keys lead to ok = false. "as string" yields null and fails the empty-string
        /// checks, Convert turns null into 0 and fails the positive-id checks, and a missing
        /// "authType" throws on ToString and is caught. If an exception occurs, the fields that
        /// were not yet assigned keep their default values.
        /// </summary>
        private TalsavikCredentials(Hashtable parsed, out bool ok) {
            try {
                Username = parsed["username"] as string;
                Password = parsed["password"] as string;
                IdUser = Convert.ToInt64(parsed["idUser"]);
                IdVideoGame = Convert.ToInt32(parsed["idVideoGame"]);
                ShowPubli = Convert.ToBoolean(parsed["showPubli"]);
                Environment = parsed["environment"] as string;
                Locale = parsed["locale"] as string;
                AuthType = parsed["authType"].ToString();
                // "talsavikToken" is the only optional key: when it is absent the token is an
                // empty string, and it is not part of the ok check.
                TalsavikToken = !parsed.ContainsKey("talsavikToken") ? string.Empty : 
                                 parsed["talsavikToken"] as string;
                // Every required string must be non-empty and both ids must be positive. For
                // example, an idVideoGame of 0 fails here even though the conversion succeeded.
                ok = !string.IsNullOrEmpty(Username)&&!string.IsNullOrEmpty(Password)&&IdUser>0
                  && IdVideoGame>0&&!string.IsNullOrEmpty(Environment)&&!string.IsNullOrEmpty(Locale)
                  && !string.IsNullOrEmpty(AuthType);
            } catch (Exception e) {
                UnityEngine.Debug.LogError("TalsavikCredentials parse error:"+e);
                ok = false;
            }
        }            
        

        /// <summary>
        /// Returning null means "no error present", and the caller then goes on to parse
        /// credentials. JSON that could not be parsed gives ParseError. Server codes outside 1 to
        /// 10, including 11 and 12, map to Unknown. A non-numeric code makes Convert throw, which
        /// falls through to Unknown after the catch.
        /// </summary>
        private static Error? GetError(Hashtable parsed) {
            if (parsed == null) {return Error.ParseError();}
            if (!parsed.ContainsKey("errorCode")) {return null;}

            string errorMessage = !parsed.ContainsKey("error") ? 
                string.Empty : parsed["error"].ToString();
            try {
                var errorCode = Convert.ToInt32(parsed["errorCode"]);
                switch (errorCode) {
                    case 1: return new Error(ErrorCode.ExpiredToken, errorMessage);
                    case 2: return new Error(ErrorCode.InvalidToken, errorMessage);
                    case 3: return new Error(ErrorCode.UserCreationError, errorMessage);
                    case 4: return new Error(ErrorCode.Maintenance,      errorMessage);
                    case 5: return new Error(ErrorCode.ExternalApiError, errorMessage);
                    case 6: return new Error(ErrorCode.InvalidUserPassword, errorMessage);
                    case 7: return new Error(ErrorCode.InvalidSession, errorMessage);
                    case 8: return new Error(ErrorCode.RepeatedEmail, errorMessage);
                    case 9: return new Error(ErrorCode.InvalidRegistrationData, errorMessage);                    
                    case 10: return new Error(ErrorCode.AlreadyLogged, errorMessage);                    
                    // For example, {"errorCode":6,"error":"bad"} returns InvalidUserPassword with
                    // message "bad", while an errorCode of 42 returns Unknown with message "bad".
                    default:return new Error(ErrorCode.Unknown, errorMessage);                    
                }
            } catch {
            }
            return new Error(ErrorCode.Unknown, errorMessage);
        }

        /// <summary>
        /// A null result here means the JSON was parsed and had no "errorCode" key.
        /// </summary>
        public static Error? GetError(string json) {            
            return GetError(XUPorterJSON.MiniJsonExtensions.hashtableFromJson(json));            
        }

        /// <summary>
        /// The error check runs before construction, so a server error response never reaches the
        /// field validation. A response without an error key that fails validation becomes
        /// ParseError.
        /// </summary>
        public static Either<Error, TalsavikCredentials> Parse(string json) {
            Hashtable parsed   = XUPorterJSON.MiniJsonExtensions.hashtableFromJson(json);
            Error?    maybeErr = GetError(parsed);

            if (maybeErr.HasValue) 
                return Either<Error, TalsavikCredentials>.Left(maybeErr.Value);

            bool ok;
            var  creds = new TalsavikCredentials(parsed, out ok);
            if (!ok) return Either<Error, TalsavikCredentials>.Left(Error.ParseError());

            return Either<Error, TalsavikCredentials>.Right(creds);
        }
    }

    public static class TalsavikCredentialsErrorExt {
        /// <summary>
        /// A missing error (null) counts as a network error here, unlike IsInvalidPassword, where
        /// null gives false.
        /// </summary>
        public static bool IsNetworkError(this TalsavikCredentials.Error? error) {
            return !error.HasValue ? true : error.Value.IsNetworkError();
        }                   
        public static bool IsNetworkError(this TalsavikCredentials.Error error) {
            // True for HTTPError, ParseError and Unknown, because these are the codes at or above
            // 11.
            return error.ErrorCode >= TalsavikCredentials.ErrorCode.HTTPError;
        }                   

        public static bool IsInvalidPassword(this TalsavikCredentials.Error? error) {
            return error.HasValue && error.Value.IsInvalidPassword();
        }
        public static bool IsInvalidPassword(this TalsavikCredentials.Error error) {
            return error.ErrorCode == TalsavikCredentials.ErrorCode.InvalidUserPassword;
        }

        public static string GetLocaleKey(this TalsavikCredentials.Error? error) {
            if (!error.HasValue) return "PopupError.NoNetworkConnection";
            return error.Value.GetLocaleKey();            
        }      	    	

        /// <summary>
        /// For example, InvalidUserPassword (6) gives "PSLoginError.error6", while ParseError gives
        /// the no-network key because it counts as a network error.
        /// </summary>
        public static string GetLocaleKey(this TalsavikCredentials.Error error) {
            if (error.IsNetworkError()) return "PopupError.NoNetworkConnection";	    	
            return "PSLoginError.error" + (int)error.ErrorCode;
        }

        public static string DebugText(this TalsavikCredentials.Error? error) {
            if (!error.HasValue) return "NetworkError";
            return error.Value.DebugText();
        }

        /// <summary>
        /// Enum ToString gives the member name, so an InvalidToken error with message "x" prints "x
        /// (InvalidToken)".
        /// </summary>
        public static string DebugText(this TalsavikCredentials.Error error) {
            return error.ErrorMessage + " (" + error.ErrorCode +")";
        }
    }

    public static class CurrencyTypeConv {
        /// <summary>
        /// Points maps to 254 rather than to the next free number, and any type not listed maps to
        /// -1. FromInt is the exact inverse for the six mapped values and returns null for any
        /// other integer, including -1.
        /// </summary>
        public static int ToInt(CurrencyType type) {
            switch (type) {
                case CurrencyType.Coins : return 0;
                case CurrencyType.Credits : return 1;
                case CurrencyType.Exp : return 2;
                case CurrencyType.ItemPack : return 3;
                case CurrencyType.Subscription : return 4;
                case CurrencyType.Points : return 254;
            }
            return -1;
        }

        public static CurrencyType? FromInt(int c) {
            switch (c) {
                case 0 : return CurrencyType.Coins;
                case 1 : return CurrencyType.Credits;
                case 2 : return CurrencyType.Exp;
                case 3 : return CurrencyType.ItemPack;
                case 4 : return CurrencyType.Subscription;
                case 254 : return CurrencyType.Points;
				default: return null;
            }
        }

        public static CurrencyType Inverse(CurrencyType c) {
            // Coins maps to Credits; every other type, including Credits itself, maps to Coins.
            return c == CurrencyType.Coins ? CurrencyType.Credits: CurrencyType.Coins;
        }
    }

    /// <summary>
    /// The spline stores segment k as points 3k to 3k+3. Neighbouring segments share a joint, so
    /// the point count is 3·CurveCount+1. modes holds one entry per joint, so its length is
    /// CurveCount+1. When loop is set, the last point equals the first and the last mode equals the
    /// first.
    /// </summary>
    public class BSpline : UnityEngine.MonoBehaviour {
        public const float DEFAULT_SIZE = 100.0f;

        public enum BSplineMode {
            Free,
            Aligned,
            Mirrored
        }

        [UnityEngine.SerializeField]
        private UnityEngine.Vector3[] points;
        [UnityEngine.SerializeField]
        private BSplineMode[] modes;
        [UnityEngine.SerializeField]
        private bool loop;
        [UnityEngine.SerializeField]
        bool showDirections;

        /// <summary>
        /// Holds the number of step chunks per curve. AddCurve, RemoveCurve and Reset resize it to
        /// CurveCount, and newly added entries start at 0.
        /// </summary>
        public int[] ChunksPerCurve;
        
        public bool ShowDirections {
            get {return showDirections;}
            set {showDirections = value;}
        }

        public bool Loop {
            get {
                return loop;
            }
            // When loop is turned on, the first mode is copied to the last one. SetControlPoint(0,
            // points[0]) then moves by a zero delta, which only copies point 0 onto the last point
            // and re-enforces the mode.
            set {
                loop = value;
                if (value) {
                    modes[modes.Length - 1] = modes[0];
                    SetControlPoint(0, points[0]);
                }
            }
        }

        public int ControlPointCount {
            get {
                return points.Length;
            }
        }

        public UnityEngine.Vector3 GetControlPoint (int index) {
            return points[index];
        }

        /// <summary>
        /// Moving a joint (index divisible by 3) drags its neighbouring handles by the same delta.
        /// With loop on, joint 0 and the last joint are the same point, so both ends are updated.
        /// For example, with 7 looped points, moving point 0 by (1,0,0) shifts points 1 and 5 and
        /// sets point 6 to the new position. A handle is simply set, and EnforceMode then adjusts
        /// its partner.
        /// </summary>
        public void SetControlPoint(int index, UnityEngine.Vector3 point) {
            if (index % 3 == 0) {
                UnityEngine.Vector3 delta = point - points[index];
                if (loop) {
                    if (index == 0) {
                        points[1] += delta;
                        points[points.Length - 2] += delta;
                        points[points.Length - 1] = point;
                    } else if (index == points.Length - 1) {
                        points[0] = point;
                        points[1] += delta;
                        points[index - 1] += delta;
                    } else {
                        points[index - 1] += delta;
                        points[index + 1] += delta;
                    }
                } else {
                    if (index > 0) {
                        points[index - 1] += delta;
                    }
                    if (index + 1 < points.Length) {
                        points[index + 1] += delta;
                    }
                }
            }
            points[index] = point;
            EnforceMode(index);
        }

        public BSplineMode GetControlPointMode(int index) {
            // (index+1)/3 groups each joint with the handles on both sides. For example, indices
            // 2, 3 and 4 all use modes[1], and indices 0 and 1 use modes[0].
            return modes[(index + 1) / 3];
        }

        public void SetControlPointMode(int index, BSplineMode mode) {
            int modeIndex = (index + 1) / 3;
            modes[modeIndex] = mode;
            // In a loop, the first and last joints are one point, so their modes are kept equal.
            if (loop) {
                if (modeIndex == 0) {
                    modes[modes.Length - 1] = mode;
                } else if (modeIndex == modes.Length - 1) {
                    modes[0] = mode;
                }
            }
            EnforceMode(index);
        }

        /// <summary>
        /// Keeps the handle on the side that was touched fixed and recomputes the opposite handle
        /// around the joint. Free joints skip this, and so do the two end joints of an open spline.
        /// Mirrored places the opposite handle at the exact reflection. Aligned keeps that handle's
        /// own distance and only flips its direction.
        /// </summary>
        private void EnforceMode(int index) {
            int modeIndex = (index + 1) / 3;
            BSplineMode mode = modes[modeIndex];
            if (mode == BSplineMode.Free || (!loop && (modeIndex == 0 || modeIndex == modes.Length - 1))) {
                return;
            }

            int middleIndex = modeIndex * 3;
            int fixedIndex, enforcedIndex;
            // Touching the joint itself or the handle before it keeps the previous handle fixed.
            // Indices that run off either end wrap to the handle beside the shared loop joint (1
            // or Length-2).
            if (index <= middleIndex) {
                fixedIndex = middleIndex - 1;
                if (fixedIndex < 0) {
                    fixedIndex = points.Length - 2;
                }
                enforcedIndex = middleIndex + 1;
                if (enforcedIndex >= points.Length) {
                    enforcedIndex = 1;
                }
            } else {
                fixedIndex = middleIndex + 1;
                if (fixedIndex >= points.Length) {
                    fixedIndex = 1;
                }
                enforcedIndex = middleIndex - 1;
                if (enforcedIndex < 0) {
                    enforcedIndex = points.Length - 2;
                }
            }

            UnityEngine.Vector3 middle = points[middleIndex];
            // For example, index 4 gives middle 3, fixed 4 and enforced 2. With point 3 at (3,0,0)
            // and point 4 at (4,0,0), Mirrored sets point 2 to (2,0,0). Aligned with point 2 two
            // units away sets it to (1,0,0).
            UnityEngine.Vector3 enforcedTangent = middle - points[fixedIndex];
            if (mode == BSplineMode.Aligned) {
                enforcedTangent = enforcedTangent.normalized * UnityEngine.Vector3.Distance(middle, points[enforcedIndex]);
            }
            points[enforcedIndex] = middle + enforcedTangent;
        }

        public int CurveCount {
            get {
                // For example, 4 points give 1 curve and 7 points give 2.
                return (points.Length - 1) / 3;
            }
        }

        /// <summary>
        /// Splits the 0..1 parameter range evenly across the curves. Four or fewer points give the
        /// whole range. For example, with 3 curves, curve 1 gives (0.333, 0.667).
        /// </summary>
        public Pair<float, float> GetCurveTime(int curve) {
            if (points.Length <= 4) return new Pair<float, float>(0.0f, 1.0f);

            int totalCurves = CurveCount;
            curve = UnityEngine.Mathf.Clamp(curve, 0, totalCurves);
            float dx = 1.0f / totalCurves;
            float start = curve * dx;
            return new Pair<float, float>(UnityEngine.Mathf.Max(0.0f, start), UnityEngine.Mathf.Min(start + dx));
        }


        public Pair<float, float> GetCurveTime(int startCurve, int endCurve) {
            return new Pair<float, float>(
                UnityEngine.Mathf.Max(0.0f, GetCurveTime(startCurve).First),
                UnityEngine.Mathf.Min(GetCurveTime(endCurve).Second)
            );
        }

        /// <summary>
        /// Returns the curve whose start (when first is true) or end lies nearest to time. Ties
        /// keep the lower index because the comparison is strict. For example, with 4 curves, time
        /// 0.6 and first set, the starts 0.5 and 0.75 are 0.1 and 0.15 away, so the result is curve
        /// 2.
        /// </summary>
        public int FitCurve(float time, bool first) {
            int totalCurves = CurveCount;
            int closestCurveIndex = 0;
            float bestDistance = -1.0f;
            for (int i = 0; i < totalCurves; ++i) {
                float dist = UnityEngine.Mathf.Abs(time - (first ? GetCurveTime(i).First : GetCurveTime(i).Second));
                if (bestDistance == -1.0f || dist < bestDistance) {
                    bestDistance = dist;
                    closestCurveIndex = i;
                }
            }
            return closestCurveIndex;            
        }

        /// <summary>
        /// The integer part of t·CurveCount picks the segment and the fraction is the local
        /// parameter. For example, with 3 curves, t = 0.5 gives 1.5, which is segment 1 (points 3
        /// to 6) at local 0.5. A t of 1 or more uses the last segment at local 1, and a negative t
        /// clamps to 0. The result is in world space.
        /// </summary>
        public UnityEngine.Vector3 GetPoint(float t) {
            int i;
            if (t >= 1f) {
                t = 1f;
                i = points.Length - 4;
            }
            else {
                t = UnityEngine.Mathf.Clamp01(t) * CurveCount;
                i = (int)t;
                t -= i;
                i *= 3;
            }
            return transform.TransformPoint(BSplineUtils.GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], t));
        }

        public UnityEngine.Vector3 GetVelocity (float t) {
            int i;
            if (t >= 1f) {
                t = 1f;
                i = points.Length - 4;
            }
            else {
                t = UnityEngine.Mathf.Clamp01(t) * CurveCount;
                i = (int)t;
                t -= i;
                i *= 3;
            }
            // Subtracting transform.position removes the translation that TransformPoint adds,
            // leaving the derivative rotated and scaled into world orientation.
            return transform.TransformPoint(BSplineUtils.GetFirstDerivative(points[i], points[i + 1], points[i + 2], points[i + 3], t))-transform.position;
        }
     
        public UnityEngine.Vector3 GetDirection (float t) {
            return GetVelocity(t).normalized;
        }

        // Utils methods

        public int GetChunks(int curve) {
			// An index outside the array counts as a single chunk, while an in-range entry of 0
			// means no chunks.
			if (curve < 0 || curve >= ChunksPerCurve.Length) return 1;
            return ChunksPerCurve[curve];
        }

        /// <summary>
        /// Appends one curve whose three new points lie 100 units apart along x from the current
        /// last point. The new joint copies the previous mode, and EnforceMode runs on the former
        /// last joint, now at Length-4. When looping, the new end is then snapped back onto point
        /// 0.
        /// </summary>
        public void AddCurve () {
            UnityEngine.Vector3 point = points[points.Length - 1];
            Array.Resize(ref points, points.Length + 3);
            point.x += DEFAULT_SIZE;
            points[points.Length - 3] = point;
            point.x += DEFAULT_SIZE;
            points[points.Length - 2] = point;
            point.x += DEFAULT_SIZE;
            points[points.Length - 1] = point;

            Array.Resize(ref modes, modes.Length + 1);
            modes[modes.Length - 1] = modes[modes.Length - 2];
            EnforceMode(points.Length - 4);

            if (Loop) {
                points[points.Length - 1] = points[0];
                modes[modes.Length - 1] = modes[0];
                EnforceMode(0);
            }
            
            Array.Resize(ref ChunksPerCurve, CurveCount);
        }

        public void RemoveCurve() {
			// At least one curve always remains.
			if (CurveCount <= 1) {
				return;
			}

            Array.Resize(ref points, points.Length - 3);
            Array.Resize(ref modes, modes.Length - 1);

            if (Loop) {
                points[points.Length - 1] = points[0];
                modes[modes.Length - 1] = modes[0];
                EnforceMode(0);
            }

            Array.Resize(ref ChunksPerCurve, CurveCount);
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor. It builds a single
        /// open curve along x at height 10, with both joints Free.
        /// </summary>
        public void Reset () {
            points = new UnityEngine.Vector3[] {
                new UnityEngine.Vector3(DEFAULT_SIZE, 10.0f, 0.0f),
                new UnityEngine.Vector3(200.0f, 10.0f, 0.0f),
                new UnityEngine.Vector3(300.0f, 10.0f, 0.0f),
                new UnityEngine.Vector3(400.0f, 10.0f, 0.0f)
            };
            modes = new BSplineMode[] {
                BSplineMode.Free,
                BSplineMode.Free
            };
			Array.Resize(ref ChunksPerCurve, CurveCount);
        }
    }

    /// <summary>
    /// Progress runs from 0 to 1 at a rate of deltaTime/Duration per frame. Once stops at 1, Loop
    /// wraps, and PingPong reflects the overshoot. For example, PingPong at 0.98 plus 0.05 becomes
    /// 0.97 moving backward. Falling below 0 while moving backward always reflects and turns
    /// forward again.
    /// </summary>
    public class BSplinePathController : UnityEngine.MonoBehaviour {
        public enum FollowMode {
            Once,
            Loop,
            PingPong
        }

        public BSpline Spline;
        public float Duration;
        public bool LookForward;
        public FollowMode Mode;
        public bool Play;
        public bool PlayOnAwake;

        float progress = 0.0f;
        bool goingForward = true;

        void Awake() {
            // Overrides any inspector value of Play with PlayOnAwake.
            Play = PlayOnAwake;
        }

        void Update () {
            if(Play) {
                if (goingForward) {
                    progress += UnityEngine.Time.deltaTime / Duration;
                    if (progress > 1.0f) {
                        if (Mode == FollowMode.Once) {
                            progress = 1.0f;
                        } else if (Mode == FollowMode.Loop) {
                            progress -= 1.0f;
                        } else {
                            progress = 2.0f - progress;
                            goingForward = false;
                        }
                    }
                } else {
                    progress -= UnityEngine.Time.deltaTime / Duration;
                    if (progress < 0.0f) {
                        progress = -progress;
                        goingForward = true;
                    }
                }

                UnityEngine.Vector3 position = Spline.GetPoint(progress);
                transform.localPosition = position;
                if (LookForward) {
                    transform.LookAt(position + Spline.GetDirection(progress));
                }
            }
        }
    }

    public class BSplinePlacer : Node {
        public BSpline Spline;
        public int Frequency;
        public bool LookForward;
        public bool PlaceOnAwake;

        public UnityEngine.Transform[] Items;


        protected override void OnAwake() {
            base.OnAwake();
            if (PlaceOnAwake) {
                RefreshPlacements();
            }
        }

        /// <summary>
        /// Places Frequency·Items.Length copies, cycling through Items in order on each round. A
        /// looped spline divides by the count, because its end equals its start. An open spline
        /// divides by count-1, so the last copy lands at t = 1. For example, 2 rounds of 3 items
        /// open gives steps of 0.2 from 0 to 1, and a single copy uses a step of 1 at t = 0. Each
        /// call adds new copies as children of this transform.
        /// </summary>
        public void RefreshPlacements() {
            if (Frequency <= 0 || Items == null || Items.Length == 0) {
                return;
            }
            float stepSize = Frequency * Items.Length;
            if (Spline.Loop || stepSize == 1) {
                stepSize = 1f / stepSize;
            }
            else {
                stepSize = 1f / (stepSize - 1);
            }
            int objectNum = 0;
            for (int p = 0; p < Frequency; p++) {
                for (int i = 0; i < Items.Length; i++){
                    UnityEngine.Transform item = UnityEngine.Object.Instantiate(Items[i]) as UnityEngine.Transform;
                    UnityEngine.Vector3 position = Spline.GetPoint(objectNum * stepSize);
                    item.transform.localPosition = position;
                    if (LookForward) {
                        item.transform.LookAt(
                            position + Spline.GetDirection(objectNum * stepSize)
                        );
                    }
                    item.transform.parent = transform;
                    ++objectNum;
                }
            }
        }
    }

    /// <summary>
    /// Moves along the spline and reports a step each time the mover crosses a joint or a chunk
    /// boundary. With AutoStep, motion continues, after an optional StepSleepTime pause. Without
    /// AutoStep, each step pauses until Resume, unless ignorePauseSteps allows passing through.
    /// Progress is normalized over the whole spline, and Duration is the time per curve.
    /// </summary>
    public class BSplineStepFollow : UnityEngine.MonoBehaviour {
        public delegate void OnPlayDelegate(BSplineStepFollow follower);        
        public delegate void OnStopDelegate(BSplineStepFollow follower);
        public delegate void OnStepDelegate(BSplineStepFollow follower);
        public delegate void OnFinishedDelegate(BSplineStepFollow follower);
        public delegate void OnPauseDelegate(BSplineStepFollow follower);
        public delegate void OnResumeDelegate(BSplineStepFollow follower);

        public enum FollowMode {
            Once,
            Loop,
            PingPong,
        }


        public BSpline Spline;
        public bool LookForward;
        public bool AutoStep;
        public float StepSleepTime;
        public bool  IsCardinal;
        float chunkCounter;
        /// <summary>
        /// A deadline on the same clock as GetTime. Update does not advance while the current time
        /// is before it.
        /// </summary>
        float sleepEndTime;
        public int ignorePauseSteps;

        public FollowMode Mode;
        public OnPlayDelegate OnPlay;
        public OnStopDelegate OnStop;
        public OnFinishedDelegate OnFinished;
        public OnPauseDelegate    OnPause;
        public OnResumeDelegate   OnResume;
        public OnStepDelegate     OnStep;

        public bool PlayOnAwake;
        public float Duration = 1.0f;
        public bool ForwardDirection = true;
        public bool UseRealTime = true;
        public bool StopOnFinish = true;

        public bool IsStopped { get; private set; }

        public bool IsPlaying { get; private set; }
        public bool IsPaused { get; private set; }
        public bool IsSleeping { get; private set; }        
        public bool IsAtJoint { get { return Progress <= 0 || Progress >= 1; } }
        public bool IsAtStep { get; private set; }        

        public float Progress { get; private set; }
        public int Joint { get; private set; }
        public int Curve { get; private set; }
        public int Chunk;

        /// <summary>
        /// A value of -1, set by Play, marks that no joint has been seen yet, so the first detected
        /// joint is not reported as a step.
        /// </summary>
        private int previousJoint;
        private int previousChunk;

        void Awake() {
            if (PlayOnAwake) {
                Play();
            }
        }

        /// <summary>
        /// The time source must match GetTime so that sleep deadlines and motion use one clock.
        /// Real time reads RealDeltaTime from the GameController singleton.
        /// </summary>
        float GetDeltaTime() {
            return !UseRealTime ? UnityEngine.Time.deltaTime :
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().RealDeltaTime;
        }

        float GetTime() {
            return !UseRealTime ? UnityEngine.Time.time : UnityEngine.Time.realtimeSinceStartup;
        }

        void Update() {
            if ((UnityEngine.Object)Spline == (UnityEngine.Object)null || 
                Spline.CurveCount == 0 || Duration <= 0) return;
            
            IsSleeping = GetTime() < sleepEndTime;
            if (!IsPlaying || IsSleeping) return;

            // For example, with 4 curves, Duration 2 and a frame of 0.1 seconds, Progress grows by
            // 0.0125. Each curve takes 2 seconds and the whole path 8.
            Progress += GetDeltaTime() / Duration * 
                (!ForwardDirection ? -1.0f : 1.0f) / Spline.CurveCount;                    

            var  stepped = false;
            var  finished = false;
            
            if (ForwardDirection) {
                if (Progress > 1.0f) {
                    finished = true;
                    stepped  = true;
                    if (Mode == FollowMode.Once) {
                        Progress = 1.0f;
                    }                    
                    else if (Mode == FollowMode.Loop) {
                        // When steps pause or sleep, Progress snaps exactly to the end rather than
                        // carrying the overshoot, so the mover stops on the boundary.
                        if (!AutoStep || StepSleepTime>0) {
                            Progress = 0;
                        } else {
                            Progress -= 1;
                        }
                    } else {
                        if (!AutoStep || StepSleepTime>0) {
                            Progress = 1;                            
                        } else {
                            Progress = 2.0f - Progress;
                        }
                        ForwardDirection = false;
                    }
                }
            } else {
                // Moving backward past 0 always turns forward again and finishes, whatever the
                // Mode.
                if (Progress < 0.0f) {
                    if (!AutoStep || StepSleepTime>0) {
                        Progress = 0;
                    } else {
                        Progress = -Progress;                        
                    }
                    ForwardDirection = true;
                    stepped  = true;                    
                    finished = true;
                }
            }

            var placedFirst = false;
            var curveLength = 1.0f / Spline.CurveCount;
         
            // Floor when moving forward and ceiling when moving backward, so Joint is the last
            // joint passed. For example, with 4 curves and Progress 0.55, the value is 2.2, giving
            // 2 forward and 3 backward.
            var curveDec = Progress * Spline.CurveCount;
            Joint = UnityEngine.Mathf.Clamp(!ForwardDirection ? 
                UnityEngine.Mathf.CeilToInt(curveDec) :
                UnityEngine.Mathf.FloorToInt (curveDec),
                0, Spline.CurveCount);

            if (Joint!=previousJoint) {
                if (previousJoint == -1) placedFirst = true;
                
                previousJoint = Joint;
                stepped       = true;                  
                // The current curve is the one beyond the joint in the direction of travel: Joint
                // forward and Joint-1 backward.
                Curve =
                 UnityEngine.Mathf.Clamp (!ForwardDirection ?  Joint - 1 : Joint, 
                    0, Spline.CurveCount);                                                
                
                if (!AutoStep || StepSleepTime>0) {
                    Progress = Joint/(float)Spline.CurveCount;
                }
            }
            var  chunkCount = Spline.GetChunks(Curve);
            
            if (chunkCount > 0) {
                // The position within the current curve, from 0 to 1. For example, with 4 curves,
                // Curve 2, Progress 0.6 and 5 chunks, it is 0.4, giving chunk 2.0, so Chunk is 2.
                var unclampedSubProgress = 
                 (Progress - Curve/(float)Spline.CurveCount) / curveLength;
                var chunkDecFloat = unclampedSubProgress*chunkCount;
                Chunk = UnityEngine.Mathf.Clamp(!ForwardDirection ?
                    UnityEngine.Mathf.CeilToInt (chunkDecFloat) :
                    UnityEngine.Mathf.FloorToInt(chunkDecFloat),
                    0,
                    chunkCount);

                if (Chunk!=previousChunk) {
                    previousChunk = Chunk;
                    if (!stepped) {
                        if (!AutoStep || StepSleepTime>0) {
                            // Snaps to the chunk boundary, for example 0.5 + 2/5·0.25 = 0.6. This
                            // is skipped when a joint change already snapped Progress this frame.
                            Progress = Curve/(float)Spline.CurveCount + 
                                       Chunk/(float)chunkCount*curveLength;
                        }
                    }
                    stepped = true;
                                                 
                }
            }

            SetToTime(Progress);
            
            // ConsumeIgnorePause decrements the counter and pauses when it reaches 0. A value of 2
            // skips one pause and pauses on the second step; a value of 0 or 1 pauses on the next
            // step.
            if (stepped && !placedFirst) {
                if (AutoStep) {
                    ConditionalSleep();
                } else if (ConsumeIgnorePause()) {
                    Pause();
                }
                if (OnStep!=null) OnStep(this);
            }
            if (finished) {
                // Stop resets Progress and Joint to 0 but does not move the transform, which stays
                // at the end point.
                if (Mode == FollowMode.Once && StopOnFinish) {
                    Stop();
                }
                if (OnFinished!=null) OnFinished(this);
            }
        }        

        bool ConsumeIgnorePause() {
            ignorePauseSteps = UnityEngine.Mathf.Max(ignorePauseSteps-1, 0);
            return ignorePauseSteps==0;
        }

        public void AddIgnorePauseStep() {
            ++ignorePauseSteps;
        }

        void ConditionalSleep() {
            if (AutoStep && StepSleepTime > 0) {
                sleepEndTime = GetTime() + StepSleepTime;                
            }
        }

        // Movement:

        public void SnapToInit() {
            SnapTo(0);
        }
        
        /// <summary>
        /// Jumps to the start of the given curve's span without changing Progress, Joint or the
        /// playing state.
        /// </summary>
        public void SnapTo(int curve) {
            SetToTime(Spline.GetCurveTime(curve).First);
        }

        public void SetToTime(float time) {
            UnityEngine.Vector3 position = Spline.GetPoint(time);

            transform.localPosition = position;
            if (LookForward) {
                // Aims through the LookAt2D extension at a point one unit ahead along the spline's
                // direction.
                transform.LookAt2D(position + Spline.GetDirection(time));
            }
        }

        // Actions:

        public void Pause() {
            if (IsStopped) return;

            IsPaused  = true;
            IsPlaying = false;
            if (OnPause!=null) OnPause(this);
        }

        public void Resume() {
            // Clearing IsSleeping only lasts until the next Update, which recomputes it from
            // sleepEndTime.
            if (IsStopped || !IsPaused) return;

            IsPaused   = false;
            IsPlaying  = true;
            IsSleeping = false;
            if (OnResume!=null) OnResume(this);
        }

        public void Play() {
            // Stop runs first and fires OnStop, so Play always restarts from Progress 0 and keeps
            // the current ForwardDirection.
            Stop();
            
            previousJoint = -1;
            previousChunk = -1;
            IsStopped  = false;
            IsPlaying  = true;
            if (OnPlay!=null) OnPlay(this);
        }

        public void Stop() {
            IsStopped  = true;
            IsPlaying  = false;
            IsPaused   = false;
            IsSleeping = false;
            // Chunk, previousChunk, Curve and ForwardDirection keep their values; Play later sets
            // previousChunk to -1.
            previousJoint = 0;
            Joint         = 0;
            Progress      = 0;
            if (OnStop!=null) OnStop(this);
        }
    }
}
