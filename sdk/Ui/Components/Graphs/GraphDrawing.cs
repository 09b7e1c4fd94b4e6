using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Feedback;

namespace Jalronor.Sdk.Ui.Components.Graphs;

/// <summary>A node of a graph: its id, what it reads, its tone, a count badge, and whether it is dimmed.</summary>
public sealed record GraphNode
{
    public required string Id { get; init; }

    public required string Label { get; init; }

    public string? Caption { get; init; }

    public StatusTone? Tone { get; init; }

    public int? Badge { get; init; }

    public bool Dimmed { get; init; }
}

/// <summary>A directed edge between two nodes' ids.</summary>
public sealed record GraphEdge
{
    public required string Id { get; init; }

    public required string From { get; init; }

    public required string To { get; init; }

    public string? Label { get; init; }

    public bool Dashed { get; init; }

    public StatusTone? Tone { get; init; }
}

/// <summary>What a node's context menu was opened for, and where it opens.</summary>
public sealed record GraphMenuRequest
{
    public required string Node { get; init; }

    public required PopupOrigin Origin { get; init; }
}

/// <summary>A node laid out: its box and its layer.</summary>
public sealed record GraphNodeBox(GraphNode Node, double X, double Y, int Layer);

/// <summary>An edge laid out: its SVG path and where its label sits.</summary>
public sealed record GraphEdgeRoute(GraphEdge Edge, string Path, double LabelX, double LabelY);

/// <summary>
/// A directed graph laid out in layers from top to bottom: each node a layer below the farthest
/// node that leads to it, the nodes of a layer ordered to cross fewer edges, every edge routed as a
/// curve from its source's bottom to its target's top, and the overall size.
/// </summary>
public sealed class GraphDrawing
{
    public const double NodeWidth = 168;
    public const double NodeHeight = 48;
    public const double NodeGap = 32;
    public const double LayerGap = 56;
    public const double Margin = 16;

    public IReadOnlyList<GraphNodeBox> Nodes { get; private init; } = [];

    public IReadOnlyList<GraphEdgeRoute> Edges { get; private init; } = [];

    public double Width { get; private init; }

    public double Height { get; private init; }

    public GraphNodeBox? BoxOf(string id) => Nodes.FirstOrDefault(box => box.Node.Id == id);

    public static GraphDrawing Of(IReadOnlyList<GraphNode> nodes, IReadOnlyList<GraphEdge> edges)
    {
        Dictionary<string, int> at = [];
        List<GraphNode> byIndex = [];
        foreach (GraphNode node in nodes.Where(node => at.TryAdd(node.Id, at.Count)))
        {
            byIndex.Add(node);
        }
        (int From, int To)[] links = [.. edges
            .Where(edge => at.ContainsKey(edge.From) && at.ContainsKey(edge.To) && edge.From != edge.To)
            .Select(edge => (at[edge.From], at[edge.To]))];

        // Longest path from the sources; a cycle stops growing at the node count.
        int[] layers = new int[at.Count];
        bool changed = at.Count > 0;
        while (changed)
        {
            changed = false;
            foreach ((int from, int to) in links)
            {
                if (layers[to] < layers[from] + 1 && layers[from] + 1 < at.Count)
                {
                    layers[to] = layers[from] + 1;
                    changed = true;
                }
            }
        }

        // Order each layer by the mean place of its neighbours, sweeping down and up.
        List<List<int>> rows = [.. Enumerable.Range(0, at.Count == 0 ? 0 : layers.Max() + 1).Select(_ => new List<int>())];
        for (int index = 0; index < at.Count; index++)
        {
            rows[layers[index]].Add(index);
        }
        double[] place = new double[at.Count];
        void Number()
        {
            foreach (List<int> row in rows)
            {
                for (int index = 0; index < row.Count; index++)
                {
                    place[row[index]] = index;
                }
            }
        }
        Number();
        for (int sweep = 0; sweep < 4; sweep++)
        {
            bool down = sweep % 2 == 0;
            foreach (List<int> row in down ? rows.Skip(1) : Enumerable.Reverse(rows).Skip(1))
            {
                double Mean(int node)
                {
                    double[] near = [.. links.Where(link => down ? link.To == node : link.From == node)
                        .Select(link => place[down ? link.From : link.To])];
                    return near.Length == 0 ? place[node] : near.Average();
                }
                Dictionary<int, double> means = row.ToDictionary(node => node, Mean);
                row.Sort((a, b) => means[a] != means[b] ? means[a].CompareTo(means[b]) : place[a].CompareTo(place[b]));
                Number();
            }
        }

        int widest = rows.Count == 0 ? 0 : rows.Max(row => row.Count);
        double width = (2 * Margin) + (widest * NodeWidth) + (Math.Max(0, widest - 1) * NodeGap);
        GraphNodeBox[] boxes = new GraphNodeBox[at.Count];
        foreach (List<int> row in rows)
        {
            double rowWidth = (row.Count * NodeWidth) + ((row.Count - 1) * NodeGap);
            double left = (width - rowWidth) / 2;
            for (int index = 0; index < row.Count; index++)
            {
                int node = row[index];
                boxes[node] = new GraphNodeBox(byIndex[node],
                    left + (index * (NodeWidth + NodeGap)), Margin + (layers[node] * (NodeHeight + LayerGap)), layers[node]);
            }
        }

        List<GraphEdgeRoute> routes = [];
        foreach (GraphEdge edge in edges.Where(edge => at.ContainsKey(edge.From) && at.ContainsKey(edge.To)))
        {
            GraphNodeBox from = boxes[at[edge.From]];
            GraphNodeBox to = boxes[at[edge.To]];
            double x1 = from.X + (NodeWidth / 2), y1 = from.Y + NodeHeight;
            double x2 = to.X + (NodeWidth / 2), y2 = to.Y;
            double bend = Math.Max(LayerGap / 2, Math.Abs(y2 - y1) / 2);
            string path = $"M{N(x1)} {N(y1)} C{N(x1)} {N(y1 + bend)} {N(x2)} {N(y2 - bend)} {N(x2)} {N(y2)}";
            routes.Add(new GraphEdgeRoute(edge, path, (x1 + x2) / 2, (y1 + y2) / 2));
        }

        return new GraphDrawing
        {
            Nodes = boxes,
            Edges = routes,
            Width = width,
            Height = (2 * Margin) + (rows.Count * NodeHeight) + (Math.Max(0, rows.Count - 1) * LayerGap),
        };
    }

    internal static string N(double value) => value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
}
