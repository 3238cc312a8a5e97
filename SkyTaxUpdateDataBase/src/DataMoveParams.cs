/*
 * Holds two connection strings and the isSingle flag, which defaults to true.
 */
namespace Sky.Tax.UpdateDataBase
{
    public class DataMoveParams
    {
        public string Empty_SqlConnection { get; set; }
        public string Target_SqlConnection { get; set; }
        public bool isSingle = true;
    }
}
