/*
 * Reduces a worker to id, name and first name; declaring this constructor removes the implicit
 * parameterless one.
 */
namespace LIBSaisieFrais.Models
{
    public class LowWorker
    {
        public long idWorker { get; set; }
        public string name { get; set; }
        public string firstname { get; set; }

        public LowWorker(long idWorker, string name, string firstname)
        {
            this.idWorker = idWorker;
            this.name = name;
            this.firstname = firstname;
        }
    }
}
