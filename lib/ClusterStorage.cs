namespace Kubeops.Lima.Lib
{
    /// <summary>
    /// What lima keeps of a cluster in its clusterStorage.yaml.
    /// </summary>
    public class ClusterStorage
    {
        /// <summary>
        /// Every key of the cluster file, all as text, with the keys that later jobs set.
        /// </summary>
        public Dictionary<string, string> Config { get; set; } = new();

        /// <summary>
        /// Host names of the control-plane nodes.
        /// </summary>
        public List<string> Masters { get; set; } = new();

        /// <summary>
        /// Host names of the worker nodes.
        /// </summary>
        public List<string> Workers { get; set; } = new();

        /// <summary>
        /// All nodes, masters first.
        /// </summary>
        public IEnumerable<string> Nodes() => Masters.Concat(Workers);
    }

    /// <summary>
    /// The nodes file of "create nodes": the hosts to add to a cluster.
    /// </summary>
    public class NodesFile
    {
        /// <summary>
        /// Name of the cluster the hosts join.
        /// </summary>
        public string ClusterName { get; set; } = "";

        /// <summary>
        /// Hosts that join as control-plane nodes.
        /// </summary>
        public List<string> Masters { get; set; } = new();

        /// <summary>
        /// Hosts that join as worker nodes.
        /// </summary>
        public List<string> Workers { get; set; } = new();
    }
}
