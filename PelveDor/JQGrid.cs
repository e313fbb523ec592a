namespace PelveDor
{
    public class JQGrid
    {
        public int page;
        public int total;
        public int records;
        /// <summary>
        /// Each row's cell values must line up by position with the grid's columns.
        /// </summary>
        public System.Collections.Generic.List<Row> rows;

        public class Row
        {
            public int id;   //this is not the row Id, I am using this to make
            // a distincition so when I save I know to create a new row 
            // or just update an existing value
            public System.Collections.Generic.List<string> cell;

            public Row()
            {
                cell = new System.Collections.Generic.List<string>();
            }
        };

        // this is for additional information
        // the same for all rows in the grid. GridData
        public System.Collections.Generic.Dictionary<string, string> userdata;
        /// <summary>
        /// rows and each row's cell list start empty, but userdata is left null until a caller
        /// assigns it.
        /// </summary>
        public JQGrid()
        {
            rows = new System.Collections.Generic.List<Row>();
        }
    }
}
