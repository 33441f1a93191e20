// ES module imported by FlwBoardGrowth and FlwUserGrowth (JSRuntime "import", "./js/chart.js").
// It draws with the global Chart from lib/chart.js/dist/chart.umd.js, loaded by index.html.
//
// The C# side passes `data` in Chart.js form ({ labels, datasets }) and `config` as
// { type, options }. Each dataset also carries, per bar, the names behind the count
// (`description` for boards, `usernames` for users); they are shown in the tooltip footer.

const charts = new Map();
const legendPositions = ['top', 'left', 'bottom', 'right', 'chartArea'];
const maxNamesInTooltip = 10;

function namesFooter(namesField) {
    return (items) => {
        const lines = [];
        for (const item of items) {
            const names = item.dataset?.[namesField]?.[item.dataIndex];
            if (!Array.isArray(names)) continue;
            lines.push(...names.slice(0, maxNamesInTooltip));
            if (names.length > maxNamesInTooltip) lines.push(`... and ${names.length - maxNamesInTooltip} more`);
        }
        return lines;
    };
}

function renderChart(canvasId, data, config, namesField) {
    if (typeof window.Chart !== 'function') throw new Error('Chart.js is not loaded');
    const canvas = document.getElementById(canvasId);
    if (!canvas) throw new Error(`No canvas with id '${canvasId}'`);
    destroyChart(canvasId);

    const options = config?.options ?? {};
    const plugins = (options.plugins ??= {});

    // JSON cannot carry a legend position it does not know or a callback function: replace
    // what Chart.js cannot use.
    if (plugins.legend && !legendPositions.includes(plugins.legend.position)) delete plugins.legend.position;
    const tooltip = (plugins.tooltip ??= {});
    const callbacks = (tooltip.callbacks ??= {});
    for (const name of Object.keys(callbacks)) {
        if (typeof callbacks[name] !== 'function') delete callbacks[name];
    }
    callbacks.footer = namesFooter(namesField);

    const chart = new window.Chart(canvas, { type: config?.type ?? 'bar', data, options });
    charts.set(canvasId, chart);
    // Blazor keeps this as an IJSObjectReference.
    return chart;
}

export function renderFollowedBoardsChart(canvasId, data, config) {
    return renderChart(canvasId, data, config, 'description');
}

export function renderFollowedUsersChart(canvasId, data, config) {
    return renderChart(canvasId, data, config, 'usernames');
}

export function destroyChart(canvasId) {
    const canvas = document.getElementById(canvasId);
    const chart = charts.get(canvasId) ?? (canvas && window.Chart?.getChart(canvas));
    charts.delete(canvasId);
    if (chart) chart.destroy();
}
