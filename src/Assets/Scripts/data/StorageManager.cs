/*
 * Persists player settings and progress in Unity PlayerPrefs behind a lazily created singleton,
 * with a typed getter and setter for each stored key. Reads go through three static dictionaries,
 * one per value type, which load a key from PlayerPrefs on first access. Writes drop the cached
 * entry, write PlayerPrefs and save, so the next read reloads the stored value. Enums and booleans
 * are stored as ints, dates and identifiers as strings. packPlayerData and unpackPlayerData move a
 * subset of these values to and from a JSON-shaped form, and removeAllPlayerStorage wipes
 * PlayerPrefs together with the caches.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class StorageManager {
    /// <summary>
    /// The caches are static, so every StorageManager instance shares them; a missing key is filled
    /// with the PlayerPrefs default (0, 0f or the empty string) on its first read.
    /// </summary>
    private static Dictionary<string, int> intCache = new Dictionary<string, int>();
    private static Dictionary<string, float> floatCache = new Dictionary<string, float>();
    private static Dictionary<string, string> stringCache = new Dictionary<string, string>();

    private static StorageManager StorageManagerInstance = null;

    /// <summary>
    /// Creates the shared instance on the first call and returns that same object on every later
    /// call.
    /// </summary>
    public static StorageManager GetInstance() {
        if (StorageManagerInstance == null) {
            StorageManagerInstance = new StorageManager();
        }
        return StorageManagerInstance;
    }

    public float GetExtraMass() {
        return getFloatVal("extraMass");
    }

    public void SetExtraMass(float val) {
        // Negative masses are clamped to zero, e.g. -3.2 is stored as 0 while 4.5 is stored
        // unchanged.
        val = val > 0 ? val : 0;
        setFloatVal("extraMass", val);
    }

    public float GetAcid() {
        return getFloatVal("acid");
    }

    public void SetAcid(float val) {
        // Rounds to a whole number before clamping, so 3.7 becomes 4, and -1.2 becomes -1 and then
        // 0.
        val = Mathf.Round(val);
        val = val > 0 ? val : 0;
        setFloatVal("acid", val);
    }

    public int GetMedals() {
        return getIntVal("medals");

    }

    public void SetMedals(int val) {
        setIntVal("medals", val);
    }
    
    public InsectType GetInsectType() {
        // An unset key reads as 0, so the enum member with value 0 is returned when nothing was
        // saved; the other enum getters below behave the same way.
        return (InsectType)getIntVal("insectType");

    }
    public void SetInsectType(InsectType type) {
        setIntVal("insectType", (int)type);
    }

    public int GetLikes() {
        return getIntVal("likes");        
        
    }
    public void SetLikes(int val) {
        setIntVal("likes", val);
    }

    public int GetGatesTotal() {
        return getIntVal("gatesTotal");

    }
    public void SetGatesTotal(int val) {
        setIntVal("gatesTotal", val);
    }



    

    public int GetStars() {
        return getIntVal("stars");
        
    }
    public void SetStars(int val) {
        setIntVal("stars", val);
    }

    public MissionType GetCurrentMission() {
        return (MissionType)getIntVal("mission");
    }

    public void SetCurrentMission(MissionType cm) {
        setIntVal("mission", (int)cm);
    }

    public HelpKind GetCurrentHelpId() {
        return (HelpKind)getIntVal("helpId");
    }

    public void SetCurrentHelpId(HelpKind cm) {
        setIntVal("helpId", (int)cm);
    }

    public GameKind GetGameKind() {
        return (GameKind)getIntVal("gkind");
    }

    public void SetGameKind(GameKind gk) {
        setIntVal("gkind", (int)gk);
    }

    public void SetLastDailyVisit(DateTime dt) {
        // Stored with the default DateTime.ToString format of the current culture, which the
        // getter parses back with Convert.ToDateTime.
        setStringVal("lastDailyVisit", dt.ToString(), true);
    }
    public DateTime GetLastDailyVisit() {
        // An unset key reads as the empty string and maps to DateTime.MinValue; a non-empty string
        // that cannot be parsed makes Convert.ToDateTime throw a FormatException.
        string dt = getStringVal("lastDailyVisit");
        if (dt == string.Empty) {
            return DateTime.MinValue;
        }
        else {
            return Convert.ToDateTime(dt);
        }
    }

    public void SetNextBonusDate(DateTime dt) {
        setStringVal("nextBonusDate", dt.ToString(), true);
    }
    public DateTime GetNextBonusDate() {
        string dt = getStringVal("nextBonusDate");
        // Unlike the other date getters, an unset value maps to DateTime.MaxValue, so it compares
        // as later than any real date.
        if (dt == string.Empty) {
            return DateTime.MaxValue;
        }
        else {
            return Convert.ToDateTime(dt);
        }
    }

    public void SetAskedForPublishActionDate(DateTime dt) {
        setStringVal("nextAsk4PublishDate", dt.ToString(), true);
    }
    public DateTime GetAskedForPublishActionDate() {
        string dt = getStringVal("nextAsk4PublishDate");
        if (dt == string.Empty) {
            return DateTime.MinValue;
        }
        else {
            return Convert.ToDateTime(dt);
        }
    }

    public void SetLastInviteDate(DateTime dt) {
        setStringVal("lastInviteDate", dt.ToString(), true);
    }

    public DateTime GetLastInviteDate() {
        string dt = getStringVal("lastInviteDate");
        if (dt == string.Empty) {
            return DateTime.MinValue;
        }
        else {
            return Convert.ToDateTime(dt);
        }
    }

    public Vector2 GetControlPosition(string name) {
        // Each control uses two float keys, e.g. name "jump" gives "c_jump_x" and "c_jump_y"; an
        // unsaved control reads as (0, 0).
        string key = "c_" + name;
        float x = getFloatVal(key+"_x");
        float y = getFloatVal(key+"_y");
        return new Vector2(x, y);
    }

    public void SetControlPosition(string name, Vector2 pos) {
        string key = "c_" + name;
        setFloatVal(key + "_x", pos.x);
        setFloatVal(key + "_y", pos.y);
    }


    public void SetPreferJoystick(bool isPrefer) {
        setIntVal("prefJoystick", isPrefer ? 1 : 0);        
    }

    public bool IsPreferJoystic() {
        // Only a stored 1 counts as true; an unset key reads as 0 and yields false.
        return getIntVal("prefJoystick") == 1;
    }

    public void SetDisableAddMe(bool flag) {
        setIntVal("addMeDisable", flag ? 1 : 0);
    }
    public bool IsDisableAddMe() {
        return getIntVal("addMeDisable") == 1;
    }

    public void SetMaxScore(int score) {
        setIntVal("maxScore", score);
    }

    public int GetMaxScore() {
        return getIntVal("maxScore");
    }

    public void SetPreferableRegion(string regName) {
        setStringVal("prevReg", regName, true);
    }

    public string GetPreferableRegion() {
        string str = getStringVal("prevReg");
        if (string.IsNullOrEmpty(str)) {
            return "us"; // default region
        }
        return str;
    }

    public void SetGameNum(int val) {
        setIntVal("gameNum", val);
    }

    public int GetGameNum() {
        return getIntVal("gameNum");
    }

    public void SetStoredUid(string uid) {
        setStringVal("storedUid", uid, true);
    }

    public string GetStoredUid() {
        string uid = getStringVal("storedUid");
        // Returns "0" when no uid is stored; unpackPlayerData treats "0" as having no uid and
        // falls back to other identifiers.
        return string.IsNullOrEmpty(uid) ? "0" : uid;
    }

    public void SetTempId(string id) {
        setStringVal("tempId", id, true);
    }

    public string GetTempId() {
        string id = getStringVal("tempId");
        // PlayerPrefs returns the empty string for a missing key, so the result is an empty string
        // rather than null.
        return string.IsNullOrEmpty(id) ? string.Empty : id;
    }

    public void SetStoredName(string name) {
        setStringVal("storedName", name, true);
    }

    public string GetStoredName() {
        string name = getStringVal("storedName");
        return string.IsNullOrEmpty(name) ? string.Empty : name;
    }

    public void SetStoredAlias(string name) {
        setStringVal("storedAlias", name, true);
    }

    public string GetStoredAlias() {
        string name = getStringVal("storedAlias");
        return string.IsNullOrEmpty(name) ? string.Empty : name;
    }

    public bool IsSoundOff() {
        return getIntVal("soundOff") == 1;
    }

    public void SetSoundOff(bool flag) {
        setIntVal("soundOff", flag ? 1: 0);
    }

    public void SetBonusId(string id) {
        setStringVal("bonusId", id, true);
    }
    public string GetBonusId() {
        return getStringVal("bonusId");
    }
    public void ResetBonusId() {
        resetStringVal("bonusId");
    }

    /// <summary>
    /// Builds a JSON object by string concatenation, e.g.
    /// {"uid":"0","tid":"","fn":"","maxScore":0,...,"mass":0}. Only the name goes through
    /// MiniJSON.Json.Serialize, which supplies its quotes; uid and tid are wrapped in quotes
    /// directly.
    /// </summary>
    public string packPlayerData() {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append("{");
        sb.Append("\"uid\":\""+GetStoredUid()+"\",");
        sb.Append("\"tid\":\"" + GetTempId() + "\",");
        sb.Append("\"fn\":" + MiniJSON.Json.Serialize(GetStoredName()) + ",");
        sb.Append("\"maxScore\":" + GetMaxScore() + ",");
        sb.Append("\"medals\":" + GetMedals() + ",");
        sb.Append("\"likes\":" + GetLikes() + ",");
        sb.Append("\"stars\":" + GetStars() + ",");
        sb.Append("\"gameNum\":" + GetGameNum() + ",");
        // Acid and mass are floats widened to double and rounded with Math.Round, whose default
        // rounds halves to even, so 2.5 is written as 2.
        sb.Append("\"acid\":" + Math.Round(GetAcid()).ToString() + ",");
        sb.Append("\"mass\":" + Math.Round(GetExtraMass()).ToString());
        sb.Append("}");
        return sb.ToString();
    }
    /// <summary>
    /// Only the max score and the game number are zeroed; medals, likes, stars, acid and mass keep
    /// their values.
    /// </summary>
    public void resetPlayerData() {
        SetMaxScore(0);
        SetGameNum(0);
    }
    
    public void unpackPlayerData(object jdata) {
        try {
            // The cast throws if jdata is not a Dictionary<string, object>; that exception, and
            // any parse failure below, lands in the catch block.
            Dictionary<string, object> dict = (Dictionary<string, object>)jdata;
            if (dict.ContainsKey("uid")) {
                // Resolves the local identity in order: SESSION.uid, then GetStoredUid on
                // SESSION.sm, then GetTempId on SESSION.sm, moving on to the next source while the
                // value is still "0".
                string uid = SESSION.uid;
                if(uid=="0"){
                    uid = SESSION.sm.GetStoredUid();
                }
                if (uid == "0") {
                    uid = SESSION.sm.GetTempId();
                }
                // Data is applied only when its uid equals the resolved local identity; each field
                // is optional and is written only if its key is present.
                if (uid.Equals(dict["uid"].ToString())) {
                    if (dict.ContainsKey("maxScore")) {
                        int newMaxScore = Convert.ToInt32(dict["maxScore"].ToString());
                        SetMaxScore(newMaxScore);
                    }
                        
                    if (dict.ContainsKey("tid")) {
                        SetTempId(dict["tid"].ToString());
                    }
                    if (dict.ContainsKey("fn")) {
                        SetStoredName(dict["fn"].ToString());
                    }
                    if (dict.ContainsKey("gameNum")) {
                        SetGameNum(Convert.ToInt32(dict["gameNum"].ToString()));
                    }
                    if (dict.ContainsKey("medals")) {
                        SetMedals(Convert.ToInt32(dict["medals"].ToString()));
                    }
                    if (dict.ContainsKey("likes")) {
                        SetLikes(Convert.ToInt32(dict["likes"].ToString()));
                    }
                    if (dict.ContainsKey("stars")) {
                        SetStars(Convert.ToInt32(dict["stars"].ToString()));
                    }
                        
                    if (dict.ContainsKey("acid")) {
                        // Going through SetAcid and SetExtraMass applies their rounding and
                        // clamping to the incoming values as well.
                        SetAcid(float.Parse(dict["acid"].ToString()));
                    }
                    if (dict.ContainsKey("mass")) {
                        SetExtraMass(float.Parse(dict["mass"].ToString()));
                    }
                }
            }
        }
        catch (Exception ex) {
            // Fields written before the failing one stay saved, because each setter saves
            // immediately; the error is logged at error level with its stack trace.
            string stack = ex.StackTrace.ToString();
            SESSION.communicationManager.Logger(ex.Message, (int)LogLevel.error, "error", stack, null);
        }
    }

    public void removeAllPlayerStorage() {
        // DeleteAll removes every PlayerPrefs key, not only the ones this class uses; resetCache
        // then drops cached values that would otherwise still be returned.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        resetCache();
    }

    private void resetCache() {
        // New dictionaries replace the old ones instead of clearing them in place.
        intCache = new Dictionary<string, int>();
        floatCache = new Dictionary<string, float>();
        stringCache = new Dictionary<string, string>();
    }

    private int getIntVal(string key) {
        // The first read of a key loads it from PlayerPrefs into the cache; later reads return the
        // cached value without touching PlayerPrefs.
        if (!intCache.ContainsKey(key)) {
            intCache.Add(key, PlayerPrefs.GetInt(key));
        }
        return intCache[key];
    }

    private void setIntVal(string key, int value) {
        // Removing the entry instead of updating it means the next getIntVal reloads the value
        // from PlayerPrefs; Save runs on every write so the value is flushed to disk.
        if (intCache.ContainsKey(key)) {
            intCache.Remove(key);
        }
        PlayerPrefs.SetInt(key, value);
        PlayerPrefs.Save();
    }

    private void resetIntVal(string key) {
        // Dictionary.Remove does nothing for a missing key; after the deletion, reads return the
        // PlayerPrefs default again.
        intCache.Remove(key);
        PlayerPrefs.DeleteKey(key);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Float keys follow the same read-through cache and invalidate-on-write pattern as the int
    /// accessors.
    /// </summary>
    private float getFloatVal(string key) {
        if (!floatCache.ContainsKey(key)) {
            floatCache.Add(key, PlayerPrefs.GetFloat(key));
        }
        return floatCache[key];
    }

    private void setFloatVal(string key, float value) {
        if (floatCache.ContainsKey(key)) {
            floatCache.Remove(key);
        }
        PlayerPrefs.SetFloat(key, value);
        PlayerPrefs.Save();
    }

    private void resetFloatVal(string key) {
        floatCache.Remove(key);
        PlayerPrefs.DeleteKey(key);
        PlayerPrefs.Save();
    }

    private string getStringVal(string key) {
        if (!stringCache.ContainsKey(key)) {
            stringCache.Add(key, PlayerPrefs.GetString(key));
        }
        return stringCache[key];
    }

    /// <summary>
    /// forceSaving defaults to true, and every caller in this class passes true, so each string
    /// write is saved at once.
    /// </summary>
    private void setStringVal(string key, string value, bool forceSaving = true) {
        if (stringCache.ContainsKey(key)) {
            stringCache.Remove(key);
        }
        PlayerPrefs.SetString(key, value);
        if (forceSaving) {
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Returns DateTime.MinValue for an empty string, or for any string Convert.ToDateTime cannot
    /// parse, instead of throwing.
    /// </summary>
    private DateTime ConvertToDateTime(string date) {
        if (date == string.Empty) {
            return DateTime.MinValue;
        }
        else {
            try {
                return Convert.ToDateTime(date);
            }
            catch {
                return DateTime.MinValue;
            }
        }
    }

    /// <summary>
    /// Called by ResetBonusId; afterwards GetBonusId returns the empty string.
    /// </summary>
    private void resetStringVal(string key) {
        stringCache.Remove(key);
        PlayerPrefs.DeleteKey(key);
        PlayerPrefs.Save();
    }
}
