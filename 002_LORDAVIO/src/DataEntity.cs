/*
 * Base class for objects saved and restored as JSON with Newtonsoft.Json. JsonImport resets the
 * object through Clear and fills it in place; on bad input it returns false and keeps the
 * JsonException in lastError. Subclasses override Clear and GetJsonSettings.
 */
using Newtonsoft.Json;


public class DataEntity {
  protected string entityId;

  [JsonIgnore]
  private JsonException _lastError = null;

  public DataEntity(string id) {
    entityId = id;

    // Clear is virtual, so a subclass override runs here, before the subclass constructor body.
    Clear();
  }

  [JsonIgnore]
  public JsonException lastError {
    get { return _lastError; }
  }


  public string id {
    get { return entityId; }
  }

  public virtual void Clear() {
    _lastError = null;
  }

  /// <summary>
  /// Counts as equal when the hash codes of the two exported JSON strings match.
  /// </summary>
  public virtual bool Compare(DataEntity other) {
    return JsonExport().GetHashCode() == other.JsonExport().GetHashCode();
  }

  public virtual string JsonExport() {
    JsonSerializerSettings settings = GetJsonSettings();

    return JsonConvert.SerializeObject(this, settings);
  }

  public virtual bool JsonImport(string json) {
    bool ret = true;

    try {
      JsonSerializerSettings settings = GetJsonSettings();

      Clear();
      JsonConvert.PopulateObject(json, this, settings);

    } catch (JsonException e) {
      ret = false;
      _lastError = e;
    }

    return ret;
  }

  protected virtual void SetError(JsonException e) {
    _lastError = e;

  }

  protected virtual JsonSerializerSettings GetJsonSettings() {
    JsonSerializerSettings settings = new JsonSerializerSettings();

    return settings;
  }
}
