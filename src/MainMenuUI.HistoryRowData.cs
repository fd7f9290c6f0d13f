using UnityEngine;

public partial class MainMenuUI : MonoBehaviour
{
    /// <summary>One guild history row: a run or a conversion, sorted by its UTC time in milliseconds.</summary>
    private struct HistoryRowData
    {
        public bool isRun;
        public SupabaseClient.RunHistoryRow run;
        public SupabaseClient.ConversionRow conv;
        public long sortKey;
    }
}
