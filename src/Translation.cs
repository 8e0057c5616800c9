/*
 * Dialogue text is kept in PlayerPrefs under keys of the form "dialoguer-node:response", with each
 * dialoguer's highest saved node index stored under "HighestIndexOfDialoguerID:" plus its ID.
 * SaveTranslation writes an entry and raises that maximum, and GetTranslation reads one back.
 * SaveTranslations copies entries into a SQLite table and PrintTranslations logs them; both walk
 * nodes 0 to the stored maximum and responses -1 to 6, so entries outside those bounds are never
 * exported or printed. The string "NULL" stands for an absent entry throughout.
 */
using UnityEngine;

public static class Translation{
    public static void SaveTranslations(int dialoguerIDToSave){
        // The database is the file Translations.db directly inside Application.dataPath, in the
        // "URI=file:" form the Mono SQLite provider takes.
        string connectionString = "URI=file:"+Application.dataPath +"/" + "Translations.db";
        
        System.Data.IDbConnection sqLiteConnection = new Mono.Data.Sqlite.SqliteConnection(connectionString); 
        sqLiteConnection.Open(); //Open connection to the database.
        System.Data.IDbCommand sqLiteCommand = null;
        string key = "0-1:-1";
        string val = "Milk";
        // Bounds are inclusive: dialoguer 0 to dialoguerIDToSave, node 0 to the stored highest
        // index, response -1 to 6.
        // The command in use and the connection are released even when an insert throws.
        try {
            for (int i = 0; i <= dialoguerIDToSave; i++) {
                for (int x = 0; x <= PlayerPrefs.GetInt ("HighestIndexOfDialoguerID:" + i, 0); x++) {
                    for (int y = -1; y <= 6; y++) {
                        // Each row gets a fresh command, so parameters added for earlier rows do
                        // not pile up on it.
                        sqLiteCommand = sqLiteConnection.CreateCommand();
                        key = i + "-" + x+":"+y;
                        val = PlayerPrefs.GetString (key, "NULL");
                        // Response -1 is the one every node must have: if it is absent, a warning
                        // is logged and the row is still inserted with "NULL" as its text, while
                        // other absent responses are skipped.
                        if (val.Equals ("NULL")) {
                            if (y == -1) {
                                Debug.LogWarning ("Missing data for: " + key);
                                Debug.LogWarning ("Missing data for: " + key);
                            } else {
                                continue;       //Skip saving data not required for all responses.
                            }
                        }
                        // The key goes into the Value column and the text into English, both
                        // passed as parameters.
                        string sqlQuery = "INSERT INTO Translations (Value, English) VALUES " +
                            "( @key , @value )";
                        Debug.Log (sqlQuery);
                        sqLiteCommand.CommandText = sqlQuery;
                        System.Data.IDbDataParameter keyParameter = sqLiteCommand.CreateParameter();
                        keyParameter.ParameterName = "@key";
                        keyParameter.Value = key;
                        sqLiteCommand.Parameters.Add(keyParameter);
                        System.Data.IDbDataParameter valueParameter = sqLiteCommand.CreateParameter();
                        valueParameter.ParameterName = "@value";
                        valueParameter.Value = val;
                        sqLiteCommand.Parameters.Add(valueParameter);
                        sqLiteCommand.ExecuteNonQuery();
                        sqLiteCommand.Dispose();
                        // Clearing the reference keeps the finally block from disposing this
                        // command a second time.
                        sqLiteCommand = null;
                    }
                }
            }
        } finally {
            if (sqLiteCommand != null) {
                sqLiteCommand.Dispose();
            }
            sqLiteConnection.Close(); 
        }
        sqLiteConnection = null;
    }
    public static void SaveTranslation(int dialoguerID, int nodeID, int responseNumber, string text){
        // For example, dialoguer 2, node 5 and response -1 give the key "2-5:-1".
        string key = dialoguerID + "-" + nodeID+":"+responseNumber;
        
        PlayerPrefs.SetString (key,text);   //Save key then text to database.
        Debug.Log ("SAVING: #" + nodeID + "MAXIS: #" + PlayerPrefs.GetInt("HighestIndexOfDialoguerID:" + dialoguerID, 0));
        // The maximum only grows: with 3 stored, saving node 5 sets it to 5, and saving node 1
        // afterwards leaves it at 5.
        if (PlayerPrefs.GetInt ("HighestIndexOfDialoguerID:" + dialoguerID, 0) < nodeID) {
            PlayerPrefs.SetInt ("HighestIndexOfDialoguerID:" + dialoguerID, nodeID);
        }
    }
    public static string GetTranslation(int dialoguerID, int nodeID, int responseNumber){
        string key = dialoguerID + "-" + nodeID+":"+responseNumber;
        
        // When nothing is stored, an error is logged and the literal "NULL" is returned, so
        // callers must check for that string.
        string returnValue = PlayerPrefs.GetString (key, "NULL");   
        if (returnValue.Equals ("NULL")) {
            Debug.LogError ("No text saved for node: " + key);
        }
        return returnValue;
    }
    
    
    public static void PrintTranslations(){
        Debug.Log ("Highest node Indicies found:");
        // The dialogue range here comes from MessageDisplayController.INDEX_OF_FINAL_DIALOGUE
        // rather than from a parameter.
        for (int i = 0; i <= MessageDisplayController.INDEX_OF_FINAL_DIALOGUE; i++) {
            Debug.Log ("Dialoguer ID: " + i + " Highest node index: " + PlayerPrefs.GetInt ("HighestIndexOfDialoguerID:" + i, 0));
        }
        Debug.Log ("Node data found:");
        // The same bounds as the export: every dialogue, node and response saved is printed.
        for (int i = 0; i <= MessageDisplayController.INDEX_OF_FINAL_DIALOGUE; i++) {
            for (int x = 0; x <= PlayerPrefs.GetInt ("HighestIndexOfDialoguerID:" + i, 0); x++) {
                for (int y = -1; y <= 6; y++) {
                    string key = i + "-" + x+":"+y;
                    string val = PlayerPrefs.GetString (key, "NULL");
                    if (val.Equals ("NULL")) {
                        if (y == -1) {
                            Debug.LogWarning ("Missing data for: " + key);
                        } else {
                            continue;       //Skip printing data not required for all responses.
                        }
                    } else {                    
                        // Each stored entry is logged with its key and its text on separate lines.
                        Debug.Log (key + "\n" + val);
                    }
                }
            }
        }
    }
}
