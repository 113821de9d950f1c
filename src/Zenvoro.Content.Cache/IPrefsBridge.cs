/*
 * Reads and writes string values by key within a named group, with explicit Save and Rollback
 * calls.
 */
namespace Zenvoro.Content.Cache {
	public interface IPrefsBridge {
    string Group { get; }
  
    bool HasValue(string forKey);
  
    void SetValue(string forKey, string val);
  
    string GetValue(string forKey);

    string GetValue(string forKey, string defaultVal);

    bool RemoveKey(string key);

    string[] GetAllKeys();

    void DeleteAllKeys();

    void Rollback();

    void Save();
  }
}
